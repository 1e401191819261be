using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.ApiVersioning;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Caching;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Mobile.Core.DataAccess.Polly;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.HttpClientProvider;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Shared.Exceptions;
using callerio.biOnyx.Shared.Models.DTO.User;
using CloudApi;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using Xunit;

namespace callerio.biOnyx.Tests.Cloud
{
    /// <summary>
    /// The user client of cloud mode through the app's own sign-in and DataAccess against the
    /// cloud API stand-in, started on a free port of 127.0.0.1.
    /// </summary>
    [Collection("Sign-in console")]
    public sealed class UserServiceClientBionyxModeTests
    {
        [Fact]
        public async Task NewUserIsOnboardedAndSeesTheUserItCreatedInItsSystem()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var backend = new Uri($"http://127.0.0.1:{port}/api/");
            WebApplication server = CloudApiServer.Create(backend.ToString());
            await server.StartAsync();

            var b2c = new B2CConfiguration
            {
                ClientId = new Guid("7e570000-0000-4000-8000-00000000c10d"),
                Tenant = "localsignin",
                SignInPolicy = "B2C_1_SignIn",
                SignUpPolicy = "B2C_1_SignUp",
                SignUpSignInPolicy = "B2C_1_SignUpSignIn",
                ResetPasswordPolicy = "B2C_1_PasswordReset",
                Scopes = new[] { "api://localsignin/user_impersonation" },
            };
            var appState = new AppStateService(new PreferencesInMemory());
            var authentication = new AuthenticationService(new NoWindow(), appState, new EventAggregator(), NullLogger<AuthenticationService>.Instance, () => b2c);
            var dataAccessConfiguration = new DataAccessConfiguration { ApplicationApiBackendUri = backend };
            var httpClientProvider = new HttpClientSingletonProvider(authentication, new ApiVersioningService(), new CertPinningConfiguration { CaCertificateHashes = Array.Empty<string>() });
            var dataAccess = new DataAccess(httpClientProvider, dataAccessConfiguration, NullLogger<DataAccess>.Instance, new DataAccessPostErrorActionService(new CachingService(new MemoryCache(), appState)), new PolicyService());
            var users = new UserServiceClientBionyxMode(dataAccess, authentication, new CachingService(new MemoryCache(), appState), NullLogger<UserServiceClientBionyxMode>.Instance, dataAccessConfiguration, appState);

            TextReader input = Console.In;
            try
            {
                // The sign-in page of the stand-in asks for the address on standard input.
                Console.SetIn(new StringReader("erika.muster@example.org" + Environment.NewLine));
                Assert.Equal(AuthenticationResultEnum.Success, await authentication.SignInAsync());
                appState.SetActiveUser(authentication.GetUserContext().UserObjectId.Value);

                await Assert.ThrowsAsync<NotFoundException>(() => users.GetCurrentUserAsync());
                UserDTO user = await users.OnboardUserAsync("de");
                appState.CurrentSystemId = user.OwnSystemId;

                Guid created = await users.CreateOrUpdateNonAdminUserAsync(Guid.Empty, new CreateOrUpdateUserDTO { Name = "Max Muster" });
                var overview = (await users.GetUserOverviewForCurrentSystemAsync()).ToList();

                Assert.Equal("erika.muster@example.org", user.Email);
                Assert.Equal(authentication.GetUserContext().UserObjectId, user.UserObjectId);
                Assert.Equal(user.UserId, (await users.GetCurrentUserAsync()).UserId);
                Assert.Equal(new[] { "Erika Muster", "Max Muster" }, overview.Select(u => u.Name));
                Assert.Equal(created, overview.Single(u => u.Name == "Max Muster").UserId);
            }
            finally
            {
                Console.SetIn(input);
                appState.CurrentSystemId = null;
                await authentication.SignOutAsync();
                await server.StopAsync();
            }
        }

        internal sealed class NoWindow : IUiRootObject
        {
            public object UiRootObject => null;
        }

        internal sealed class PreferencesInMemory : IPreferenceStorageService
        {
            private readonly Dictionary<string, object> values = new Dictionary<string, object>();

            public T GetPreference<T>(string key, T defaultValue = default) => values.TryGetValue(key, out object value) ? (T)value : defaultValue;

            public string GetPreference(string key, string defaultValue) => GetPreference<string>(key, defaultValue);

            public bool GetPreferenceByValue(string key, bool defaultValue) => GetPreference<bool>(key, defaultValue);

            public void RemovePreference(string key) => values.Remove(key);

            public void SetPreference<T>(string key, T value) => values[key] = value;

            public void SetPreferenceByValue(string key, string value) => values[key] = value;

            public void SetPreferenceByValue(string key, bool value) => values[key] = value;
        }
    }
}
