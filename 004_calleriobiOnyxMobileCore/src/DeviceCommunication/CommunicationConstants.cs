using Shiny.BluetoothLE;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication
{
    /// <summary>
    /// All BLE UUIDs here share the same tail and differ only in the leading block, so a mistyped
    /// digit there silently targets a different service or characteristic.
    /// </summary>
    public static class CommunicationConstants
    {
        public const string CallerioSppServiceUuid = "3ed1b200-c0c9-4674-91f9-c2f0afce273c"; // Callerio SPP service short = 3ed1 sss v st c     
        public const string CallerioInitServiceUuid = "3ed1b000-c0c9-4674-91f9-c2f0afce273c";
        public const string CallerioOnboardingServiceUuid = "3ed1b100-c0c9-4674-91f9-c2f0afce273c"; //addUnkown command for older board types and testing
        public const string CallerioWriteCharacteristicUuid = "3ed1b210-c0c9-4674-91f9-c2f0afce273c"; // received data from the client
        public const string CallerioNotifyCharacteristicUuid = "3ed1b220-c0c9-4674-91f9-c2f0afce273c"; // send data to the client

        /// <summary>
        /// V2 init and onboarding services sit beside the older ones, so scanners can match either
        /// generation of device.
        /// </summary>
        public const string CallerioInitV2ServiceUuid = "3ed1b400-c0c9-4674-91f9-c2f0afce273c";
        public const string CallerioOnboardingV2ServiceUuid = "3ed1b500-c0c9-4674-91f9-c2f0afce273c";

        public const string CallerioInternetLostServiceUuid = "3ed1b900-c0c9-4674-91f9-c2f0afce273c";

        /// <summary>
        /// The loader service has its own write and notify pair, separate from the SPP
        /// characteristics above.
        /// </summary>
        public static class CallerioFirmwareUpdateLoaderService
        {
            public const string ServiceUuid = "3ed1bA00-c0c9-4674-91f9-c2f0afce273c"; // Callerio firmware loader service short = 3ed1 bA00

            public static class CharacteristicUuid
            {
                public const string WriteCharacteristicUuid = "3ed1ba10-c0c9-4674-91f9-c2f0afce273c"; // Commands and data input
                public const string NotifyCharacteristicUuid = "3ed1ba20-c0c9-4674-91f9-c2f0afce273c"; // Notify
            }
        }

        /// <summary>
        /// Each characteristic UUID increments the service UUID by one in its last hex digit, from
        /// 701 to 709.
        /// </summary>
        public static class CallerioFirmwareUpdateService
        {
            public const string ServiceUuid = "3ed1b700-c0c9-4674-91f9-c2f0afce273c"; //3ed1 b700 as initial service

            public static class CharacteristicUuid
            {
                public const string Position = "3ed1b701-c0c9-4674-91f9-c2f0afce273c";
                public const string ProductionSn = "3ed1b702-c0c9-4674-91f9-c2f0afce273c";
                public const string ProductionParams = "3ed1b703-c0c9-4674-91f9-c2f0afce273c";
                public const string SoftwareVersion = "3ed1b704-c0c9-4674-91f9-c2f0afce273c";
                public const string HardwareVersion = "3ed1b705-c0c9-4674-91f9-c2f0afce273c";
                public const string CloudVersion = "3ed1b706-c0c9-4674-91f9-c2f0afce273c";
                public const string AppVersion = "3ed1b707-c0c9-4674-91f9-c2f0afce273c";
                public const string FirmwareVersion = "3ed1b708-c0c9-4674-91f9-c2f0afce273c";
                public const string UpdateVersion = "3ed1b709-c0c9-4674-91f9-c2f0afce273c";
            }
        }

        /// <summary>
        /// 10000 ms means a scan ends after ten seconds.
        /// </summary>
        public const int BleScanTimeoutInMs = 10000; // time in milliseconds
        /// <summary>
        /// DEPRECATED - do not change the value - because of compatibility to old devices with fixed value of 23
        /// </summary>
        public const int DefaultMtuSize = 23; // bytes
        /// <summary>
        /// Larger than the default of 23, so one write can carry up to 512 bytes if the peripheral
        /// grants it.
        /// </summary>
        public const int RequestedMtuSize = 512; // bytes
        public const int RequestedMtuSizeAndroid14 = 512; // Android 14 (API 34) restrict MTU requests to 244 bytes, which is the only value in practice. See https://issuetracker.google.com/issues/300538411
        /// <summary>
        /// Three-millisecond pause between sends.
        /// </summary>
        public const int DelaySending = 3; // delay in milliseconds
        public const ConnectionPriority RequestedPriority = ConnectionPriority.LowPower;
        public const string ExceptionMessageBle = "Bluetooth must be enabled in order to search devices!";

        /// <summary>
        /// Shares the UUID scheme with the service UUIDs above.
        /// </summary>
        public const string LocalModeUuid = "3ed1bb00-c0c9-4674-91f9-c2f0afce273c";
    }
}
