// Stands in for Xamarin.Essentials' AppInfo (the app's name and version): the app here is the
// program this process runs (its entry assembly), as the installed package is on the phone.
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        private static Assembly AppAssembly => Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;

        /// <summary>
        /// The package name, the entry assembly's name here.
        /// </summary>
        public static string PackageName => AppAssembly.GetName().Name;

        public static Version Version => AppAssembly.GetName().Version ?? new Version(1, 0, 0, 0);

        /// <summary>
        /// The version as shown to the user (major.minor.build).
        /// </summary>
        public static string VersionString => Version.ToString(3);

        /// <summary>
        /// The build number (the version's build part, as the phone's version code).
        /// </summary>
        public static string BuildString => Math.Max(Version.Build, 0).ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
