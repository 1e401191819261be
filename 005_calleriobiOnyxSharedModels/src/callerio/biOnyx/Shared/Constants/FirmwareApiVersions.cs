namespace callerio.biOnyx.Shared.Constants
{
    /// <summary>
    /// Version of the API between the app and the device firmware. Each named value is the first
    /// version that has the feature; the features stay in every later version.
    /// </summary>
    public enum FirmwareAppApiVersion
    {
        Initial = 1,
        EncryptingFirmwareAppApiVersion = 2,
        RequiresSystemKey = 2,
        EncryptedResetCommand = 3,
        EncryptedStartEnrollmentCommand = 3,
        EncryptedDeviceRulesSyncCommand = 4,
        GetStatusFirmwareAppApiVersion = 5,
        ApplyFpTemplateToDevice = 5,
        SignalingChanges = 6,
        AlexaLockStatusReport = 7,
        V7 = AlexaLockStatusReport,
        BleUpdate = 8,
        Api8 = 8,
        LocalMode = 9,
        TimeSchedule = 10,
        NotificationApi = 11,
        XBaseOnboarding = 99,
    }

    /// <summary>
    /// Version of the API between the device firmware and the cloud.
    /// </summary>
    public enum FirmwareCloudApiVersion
    {
        Initial = 0,
        RelayOnTime = 1,
        AlexaRoutineNotificationAndAccessLogCreation = 6,
    }

    /// <summary>
    /// Version of the firmware file format that a device accepts.
    /// </summary>
    public enum FirmwareFwApiVersion
    {
        Initial = 0,
    }
}
