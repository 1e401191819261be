// Stands in for the cloud API: builds the in-memory server and maps the routes the app's
// *ServiceClientBionyxMode classes call, under the path of ApplicationApiBackendUri.
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace CloudApi
{
    public static class CloudApiServer
    {
        /// <summary>
        /// The release configuration, relative to the repository root.
        /// </summary>
        public const string ReleaseConfigPath = "002_calleriobiOnyxMobile/src/Resources/Config/ReleaseConfig.json";

        /// <summary>
        /// Builds the server for the backend address the app uses, e.g. "http://127.0.0.1:5080/api/":
        /// it listens on the address' host and port and answers under its path.
        /// </summary>
        public static WebApplication Create(string backendUri, CloudStore store = null)
        {
            var uri = new Uri(backendUri.EndsWith('/') ? backendUri : backendUri + "/");
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(uri.GetLeftPart(UriPartial.Authority));
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            store ??= new CloudStore();
            builder.Services.AddSingleton(store);
            builder.Services.AddSingleton<DeviceLinks>();
            builder.Services.AddSingleton<EnrollmentRoutes.Enrollments>();
            builder.Services.AddSignalR();

            var app = builder.Build();
            string prefix = uri.AbsolutePath.TrimEnd('/');
            app.Use(async (context, next) =>
            {
                if (context.Request.Path.StartsWithSegments(prefix) && Caller.ObjectIdOf(context) == null)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }

                // The outdated-API route answers every version: the app asks it after a mismatch.
                if (!context.Request.Path.StartsWithSegments(prefix + "/OutdatedApi")
                    && Version.TryParse(context.Request.Query["api-version"], out Version asked)
                    && (asked.Major != store.ApiVersion.Major || asked.Minor > store.ApiVersion.Minor))
                {
                    context.Response.StatusCode = StatusCodes.Status400BadRequest;
                    return;
                }

                await next().ConfigureAwait(false);
            });

            RouteGroupBuilder api = app.MapGroup(prefix);
            UserRoutes.Map(api);
            SystemRoutes.Map(api);
            MobileClientRoutes.Map(api);
            LocationRoutes.Map(api);
            DeviceRoutes.Map(api);
            FunctionRoutes.Map(api);
            AccessPointRoutes.Map(api);
            TimeScheduleRoutes.Map(api);
            KeyRecoveryRoutes.Map(api);
            PushRoutes.Map(api);
            WebhookRoutes.Map(api);
            ThirdPartyRoutes.Map(api);
            SupportRoutes.Map(api);
            AccessPropertyRoutes.Map(api);
            DeviceRulesRoutes.Map(api);
            InvitationRoutes.Map(api);
            ProfileImageRoutes.Map(app);
            DeviceLinks.Map(app);
            EnrollmentRoutes.Map(app, api);
            FirmwareRolloutRoutes.Map(app, api);
            return app;
        }

        /// <summary>
        /// The value of a "--urls" argument (or "--urls=…"), or null.
        /// </summary>
        public static string UrlsFromArguments(string[] args) => Argument(args, "--urls");

        /// <summary>
        /// The value of the named argument, given as "--name value" or "--name=value", or null.
        /// </summary>
        public static string Argument(string[] args, string name)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith(name + "=", StringComparison.Ordinal))
                {
                    return args[i].Substring(name.Length + 1);
                }

                if (args[i] == name && i + 1 < args.Length)
                {
                    return args[i + 1];
                }
            }

            return null;
        }

        /// <summary>
        /// The backend address for a given listening address: its own path if it has one, else
        /// the path of the configured address (or the root when no configuration is found).
        /// </summary>
        public static string WithAddress(string urls)
        {
            var listen = new Uri(urls);
            if (listen.AbsolutePath != "/")
            {
                return listen.ToString();
            }

            string path;
            try
            {
                path = new Uri(UrlFromReleaseConfig()).AbsolutePath;
            }
            catch (FileNotFoundException)
            {
                path = "/";
            }

            return new UriBuilder(listen) { Path = path }.Uri.ToString();
        }

        /// <summary>
        /// ApplicationApiBackendUri of the release configuration, found from the current folder
        /// or the program's folder upwards.
        /// </summary>
        public static string UrlFromReleaseConfig()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (var folder = new DirectoryInfo(start); folder != null; folder = folder.Parent)
                {
                    string path = Path.Combine(folder.FullName, ReleaseConfigPath);
                    if (File.Exists(path))
                    {
                        var config = JObject.Parse(File.ReadAllText(path));
                        return (string)config["DataAccessConfiguration"]["ApplicationApiBackendUri"];
                    }
                }
            }

            throw new FileNotFoundException("The release configuration was not found above this folder.", ReleaseConfigPath);
        }
    }
}
