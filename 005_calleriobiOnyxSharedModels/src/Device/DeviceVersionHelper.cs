/*
 * Answers whether a firmware API version has a given capability by comparing it with that
 * capability's threshold member of the version enum. Each check can be reached from the enum, or
 * through an int overload that casts a raw number to the enum first. Every check is an inclusive
 * lower bound, so any later version also counts as supporting the feature. Most checks read
 * FirmwareAppApiVersion; the Alexa routine notification check reads FirmwareCloudApiVersion, so
 * its int overload must be given a cloud version number.
 */
using callerio.biOnyx.Shared.Constants;

namespace callerio.biOnyx.Shared.Models.Device
{
    public static class DeviceVersionHelper
    {
        public static bool RequiresSystemKey(this FirmwareAppApiVersion version)
        {
            // The threshold member itself already returns true, and every version after it does
            // too.
            return version >= FirmwareAppApiVersion.RequiresSystemKey;
        }
        public static bool RequiresEncryptedResetCommand(this FirmwareAppApiVersion version)
        {
            return version >= FirmwareAppApiVersion.EncryptedResetCommand;
        }
        public static bool RequiresEncryptedDeviceRulesSyncCommand(this FirmwareAppApiVersion version)
        {
            return version >= FirmwareAppApiVersion.EncryptedDeviceRulesSyncCommand;
        }
        public static bool SupportsFpTemplateSync(this FirmwareAppApiVersion version)
        {
            // Template sync is keyed to the ApplyFpTemplateToDevice member, so moving that member
            // moves this check.
            return version >= FirmwareAppApiVersion.ApplyFpTemplateToDevice;
        }

        public static bool RequiresEncryptedStartEnrollmentCommand(this FirmwareAppApiVersion version)
        {
            // Returns false for any version below EncryptedStartEnrollmentCommand and true from it
            // onward.
            return version >= FirmwareAppApiVersion.EncryptedStartEnrollmentCommand;
        }
        public static bool RequiresEncryptedExecuteFunctionCommand(this FirmwareAppApiVersion version)
        {
            // The threshold is the enum member EncryptingFirmwareAppApiVersion, not the integer
            // constant of the same name in Constants; this method reads only the enum.
            return version >= FirmwareAppApiVersion.EncryptingFirmwareAppApiVersion;
        }
        public static bool SupportsGetStatusCommand(this FirmwareAppApiVersion version)
        {
            // Like the execute-function check, this reads the enum member that shares its name
            // with a Constants field, not the field itself.
            return version >= FirmwareAppApiVersion.GetStatusFirmwareAppApiVersion;
        }
        /// <summary>
        /// Supported versions: FirmwareAppApiVersion (I >= 6)
        /// </summary>
        public static bool SupportsSignalingChanges(this FirmwareAppApiVersion version)
        {
            return version >= FirmwareAppApiVersion.SignalingChanges;
        }
        /// <summary>
        /// Supported versions: FirmwareAppApiVersion (I >= 7)
        /// </summary>
        public static bool SupportsAlexaLockStatusReport(this FirmwareAppApiVersion version)
        {
            return version >= FirmwareAppApiVersion.AlexaLockStatusReport;
        }

        /// <summary>
        /// Support Alexa notification about unexpected status change and klog creation on device
        /// Supported versions FirmwareCloudApiVersion (I >= 6)
        /// </summary>
        public static bool SupportsAlexaRoutineNotificationAndAccessLogCreation(this FirmwareCloudApiVersion version)
        {
            // Unlike the other checks, this one extends FirmwareCloudApiVersion, so an app API
            // version cannot be passed here without a cast.
            return version >= FirmwareCloudApiVersion.AlexaRoutineNotificationAndAccessLogCreation;
        }

        /// <summary>
        /// Supported versions: FirmwareAppApiVersion (I >= 8)
        /// </summary>
        public static bool SupportsBleUpdate(this FirmwareAppApiVersion version)
        {
            return version >= FirmwareAppApiVersion.BleUpdate;
        }

        /// <summary>
        /// Supported versions: FirmwareAppApiVersion (I >= 9)
        /// </summary>
        public static bool SupportsLocalMode(this FirmwareAppApiVersion version)
        {
            return version >= FirmwareAppApiVersion.LocalMode;
        } 
        
        
        /// <summary>
        /// Supported versions: FirmwareAppApiVersion (I >= 10)
        /// </summary>
        public static bool SupportsTimeSchedule(this FirmwareAppApiVersion version)
        {
            return version >= FirmwareAppApiVersion.TimeSchedule;
        } 
        
        /// <summary>
        /// Supported versions: FirmwareAppApiVersion (I >= 11)
        /// </summary>
        public static bool SupportsNotificationApi(this FirmwareAppApiVersion version)
        {
            return version >= FirmwareAppApiVersion.NotificationApi;
        }
        
        /// <summary>
        /// Supported versions: FirmwareAppApiVersion (I >= 99)
        /// </summary>
        public static bool SupportsXBaseOnboarding(this FirmwareAppApiVersion version)
        {
            // Returns false for every version below XBaseOnboarding, however many other
            // capabilities that version already has.
            return version >= FirmwareAppApiVersion.XBaseOnboarding;
        }

        // The DTOs carry the API versions as numbers; these read such a number as the version enum.

        public static bool RequiresSystemKey(this int version)
        {
            // The int is cast without checking that it names a defined member, so the result is a
            // plain numeric comparison with the threshold.
            return RequiresSystemKey((FirmwareAppApiVersion)version);
        }

        public static bool RequiresEncryptedResetCommand(this int version)
        {
            // Each int overload only casts and calls the enum overload of the same name, so
            // thresholds are kept in one place.
            return RequiresEncryptedResetCommand((FirmwareAppApiVersion)version);
        }

        public static bool RequiresEncryptedDeviceRulesSyncCommand(this int version)
        {
            return RequiresEncryptedDeviceRulesSyncCommand((FirmwareAppApiVersion)version);
        }

        public static bool SupportsFpTemplateSync(this int version)
        {
            return SupportsFpTemplateSync((FirmwareAppApiVersion)version);
        }

        public static bool RequiresEncryptedStartEnrollmentCommand(this int version)
        {
            return RequiresEncryptedStartEnrollmentCommand((FirmwareAppApiVersion)version);
        }

        public static bool RequiresEncryptedExecuteFunctionCommand(this int version)
        {
            return RequiresEncryptedExecuteFunctionCommand((FirmwareAppApiVersion)version);
        }

        public static bool SupportsGetStatusCommand(this int version)
        {
            return SupportsGetStatusCommand((FirmwareAppApiVersion)version);
        }

        public static bool SupportsSignalingChanges(this int version)
        {
            return SupportsSignalingChanges((FirmwareAppApiVersion)version);
        }

        public static bool SupportsAlexaLockStatusReport(this int version)
        {
            return SupportsAlexaLockStatusReport((FirmwareAppApiVersion)version);
        }

        public static bool SupportsAlexaRoutineNotificationAndAccessLogCreation(this int version)
        {
            // This overload casts to the cloud version enum, so the number passed must be a cloud
            // API version; an app version number would be judged against the cloud threshold.
            return SupportsAlexaRoutineNotificationAndAccessLogCreation((FirmwareCloudApiVersion)version);
        }

        public static bool SupportsBleUpdate(this int version)
        {
            return SupportsBleUpdate((FirmwareAppApiVersion)version);
        }

        public static bool SupportsLocalMode(this int version)
        {
            return SupportsLocalMode((FirmwareAppApiVersion)version);
        }

        public static bool SupportsTimeSchedule(this int version)
        {
            return SupportsTimeSchedule((FirmwareAppApiVersion)version);
        }

        public static bool SupportsNotificationApi(this int version)
        {
            return SupportsNotificationApi((FirmwareAppApiVersion)version);
        }

        public static bool SupportsXBaseOnboarding(this int version)
        {
            return SupportsXBaseOnboarding((FirmwareAppApiVersion)version);
        }
    }
}
