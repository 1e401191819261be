using System;

namespace callerio.biOnyx.Mobile.Core.PlatformServices
{
    /// <summary>
    /// Exposes the version both as strings and as a parsed Version.
    /// </summary>
    public interface IApplicationInfo
    {
        public string VersionString { get;  }
        public string BuildVersion { get; }
        public Version Version { get; }
        /// <summary>
        /// Returns the versionInfo Text that will be displayed e.g. in the Settings -> System Information
        /// </summary>
        public string AppVersionAndBuildInfoText { get;  }
    }
}
