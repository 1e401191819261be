/*
 * Exposes the app's version, build string and parsed version from Xamarin.Essentials, plus a
 * combined label such as "1.2.3(45)" for version "1.2.3", build "45".
 */
using callerio.biOnyx.Mobile.Core.PlatformServices;
using System;
using Xamarin.Essentials;

namespace callerio.biOnyx.Mobile.FormsServices.ApplicationInfo
{
    public class XamarinAppInfo : IApplicationInfo
    {
        public string VersionString => AppInfo.VersionString;

        public string BuildVersion => AppInfo.BuildString;

        public Version Version => AppInfo.Version;

        public string AppVersionAndBuildInfoText => VersionString + "(" + BuildVersion + ")";
    }
}
