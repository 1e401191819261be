/*
 * Holds integrity verdict strings in two nested classes, one for app checks and one for device
 * checks. Callers compare received text against these constants exactly.
 */
namespace callerio.biOnyx.Shared.Models.DTO.MobileClient
{
    public static class IntegrityResults
    {
        public static class AppIntegrity
        {
            public const string PlayRecgnized = "PLAY_RECOGNIZED";

            public const string UnRecognized = "UNRECOGNIZED_VERSION";

            public const string Unevaluated = "UNEVALUATED";
        }

        public static class DeviceIntegrity
        {
            /// <summary>
            /// Unevaluated has the same text as AppIntegrity.Unevaluated, so the text alone doesn't
            /// tell which class a verdict came from.
            /// </summary>
            public const string Unevaluated = "UNEVALUATED";
            public const string MeetsDeviceIntegrity = "MEETS_DEVICE_INTEGRITY";
            public const string MeetsBasicIntegrity = "MEETS_BASIC_INTEGRITY";
            public const string MeetsStrongIntegrity = "MEETS_STRONG_INTEGRITY";
            public const string MeetsVirtualIntegrity = "MEETS_VIRTUAL_INTEGRITY";
        }
    }

}
