// Stands in for Microsoft.AppCenter's AppCenter (the telemetry SDK's start): there is no App Center
// here, so the services started write what they would send to the standard error stream.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly object Gate = new object();
        private static readonly HashSet<Type> StartedServices = new HashSet<Type>();

        /// <summary>
        /// True once Start has been called.
        /// </summary>
        public static bool Configured { get; private set; }

        /// <summary>
        /// Starts the given services (e.g. typeof(Analytics), typeof(Crashes)); the app secret
        /// names the App Center app of each platform.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            lock (Gate)
            {
                Configured = true;
                foreach (Type service in services ?? Array.Empty<Type>())
                {
                    StartedServices.Add(service);
                }
            }

            Write("AppCenter", $"started {string.Join(", ", (services ?? Array.Empty<Type>()).Select(s => s.Name))}");
        }

        /// <summary>
        /// Whether the service was started; App Center drops what a service not started is given.
        /// </summary>
        internal static bool IsStarted(Type service)
        {
            lock (Gate)
            {
                return StartedServices.Contains(service);
            }
        }

        internal static void Write(string service, string text)
        {
            Console.Error.WriteLine($"[{service} {DateTime.Now:HH:mm:ss.fff}] {text}");
        }

        internal static string Format(IDictionary<string, string> properties)
            => properties == null || properties.Count == 0
                ? string.Empty
                : " {" + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}")) + "}";
    }
}
