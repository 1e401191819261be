/*
 * Holds dotted resource names for three JSON configuration files (debug, release, field test) plus
 * two process-wide switches that both start as true.
 */
namespace callerio.biOnyx.Mobile.Constants
{
    public static class ConfigConstants
    {
        public const string DebugConfigFullPath =
            "callerio.biOnyx.Mobile.Resources.Config.DebugConfig.json";

        public const string ReleaseConfigFullPath =
            "callerio.biOnyx.Mobile.Resources.Config.ReleaseConfig.json";

        public const string FtConfigFullPath =
             "callerio.biOnyx.Mobile.Resources.Config.FTConfig.json";

        /// <summary>
        /// A settable static, so any code can change it at run time and every reader sees the
        /// change.
        /// </summary>
        public static bool IsFieldTestAvailable { get; set; } = true;

        public static bool EnableTraceFile { get; set; } = true;
    }
}
