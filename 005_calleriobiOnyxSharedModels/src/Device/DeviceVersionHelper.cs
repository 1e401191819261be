using callerio.biOnyx.Shared.Constants;

namespace callerio.biOnyx.Shared.Models.Device
{
    public static class DeviceVersionHelper
    {
        /// <summary>
        /// Every check here is a minimum version: a feature stays enabled for every later firmware
        /// version.
        /// </summary>
        public static bool RequiresSystemKey(FirmwareAppApiVersion version)
        {
            return version >= FirmwareAppApiVersion.RequiresSystemKey;
        }
        public static bool RequiresEncryptedResetCommand(FirmwareAppApiVersion version)
        {
            return version >= FirmwareAppApiVersion.EncryptedResetCommand;
        }
        public static bool RequiresEncryptedDeviceRulesSyncCommand(FirmwareAppApiVersion version)
        {
            return version >= FirmwareAppApiVersion.EncryptedDeviceRulesSyncCommand;
        }
        public static bool SupportsFpTemplateSync(FirmwareAppApiVersion version)
        {
            return version >= FirmwareAppApiVersion.ApplyFpTemplateToDevice;
        }

        public static bool RequiresEncryptedStartEnrollmentCommand(FirmwareAppApiVersion version)
        {
            return version >= FirmwareAppApiVersion.EncryptedStartEnrollmentCommand;
        }
        public static bool RequiresEncryptedExecuteFunctionCommand(FirmwareAppApiVersion version)
        {
            // This uses the general encrypting version, not a separate execute-function threshold.
            return version >= FirmwareAppApiVersion.EncryptingFirmwareAppApiVersion;
        }
        public static bool SupportsGetStatusCommand(FirmwareAppApiVersion version)
        {
            return version >= FirmwareAppApiVersion.GetStatusFirmwareAppApiVersion;
        }
        /// <summary>
        /// Supported versions: FirmwareAppApiVersion (I >= 6)
        /// </summary>
        public static bool SupportsSignalingChanges(FirmwareAppApiVersion version)
        {
            return version >= FirmwareAppApiVersion.SignalingChanges;
        }
        /// <summary>
        /// Supported versions: FirmwareAppApiVersion (I >= 7)
        /// </summary>
        public static bool SupportsAlexaLockStatusReport(FirmwareAppApiVersion version)
        {
            return version >= FirmwareAppApiVersion.AlexaLockStatusReport;
        }

        /// <summary>
        /// Support Alexa notification about unexpected status change and klog creation on device
        /// Supported versions FirmwareCloudApiVersion (I >= 6)
        /// </summary>
        public static bool SupportsAlexaRoutineNotificationAndAccessLogCreation(FirmwareCloudApiVersion version)
        {
            return version >= FirmwareCloudApiVersion.AlexaRoutineNotificationAndAccessLogCreation;
        }

        /// <summary>
        /// Supported versions: FirmwareAppApiVersion (I >= 8)
        /// </summary>
        public static bool SupportsBleUpdate(FirmwareAppApiVersion version)
        {
            return version >= FirmwareAppApiVersion.BleUpdate;
        }

        /// <summary>
        /// Supported versions: FirmwareAppApiVersion (I >= 9)
        /// </summary>
        public static bool SupportsLocalMode(FirmwareAppApiVersion version)
        {
            return version >= FirmwareAppApiVersion.LocalMode;
        } 
        
        
        /// <summary>
        /// Supported versions: FirmwareAppApiVersion (I >= 10)
        /// </summary>
        public static bool SupportsTimeSchedule(FirmwareAppApiVersion version)
        {
            return version >= FirmwareAppApiVersion.TimeSchedule;
        } 
        
        /// <summary>
        /// Supported versions: FirmwareAppApiVersion (I >= 11)
        /// </summary>
        public static bool SupportsNotificationApi(FirmwareAppApiVersion version)
        {
            return version >= FirmwareAppApiVersion.NotificationApi;
        }
        
        /// <summary>
        /// Supported versions: FirmwareAppApiVersion (I >= 99)
        /// </summary>
        public static bool SupportsXBaseOnboarding(FirmwareAppApiVersion version)
        {
            return version >= FirmwareAppApiVersion.XBaseOnboarding;
        }
    }
}
