namespace callerio.biOnyx.Mobile.Views.NotificationCenter
{
    /// <summary>
    /// What a notification in the notification center is about, worked out from its category and
    /// properties; it picks the card, the icon and the colour the notification is shown with.
    /// </summary>
    public enum NotificationSubType
    {
        None,
        FunctionTriggeredByUserOrAdmin,
        FunctionTriggeredByFinger,
        FunctionTriggeredBySmartphone,
        FunctionTriggeredByBleFob,
        FunctionTriggeredByRfid,
        FunctionTriggeredByDigitalInput,
        SmartHomeConnection,
        DeviceUpdateAvailable,
        DeviceUpdateDoneSuccess,
        DeviceUpdateDoneFailure,
        WifiChangedSuccess,
        WifiChangedError,
        SupportDataRecodeNotification,
        InvitationNotification,
        KeyRecoveryRequest,
        DeviceOpened,
        DeviceReminderAlert
    }
}
