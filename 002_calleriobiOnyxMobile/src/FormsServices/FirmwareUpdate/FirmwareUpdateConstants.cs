namespace callerio.biOnyx.Mobile.FormsServices.FirmwareUpdate
{
    /// <summary>
    /// Navigation parameter keys passed with a firmware update; the value under each key is named by it.
    /// </summary>
    public static class FirmwareUpdateConstants
    {
        /// <summary>
        /// bool: the device must be updated before it can be used.
        /// </summary>
        public const string UpdateRequired = nameof(UpdateRequired);

        /// <summary>
        /// The device connection of the device to update.
        /// </summary>
        public const string DeviceConnection = nameof(DeviceConnection);

        /// <summary>
        /// The <see cref="FirmwareUpdate.FirmwareUpdateType"/> of the update.
        /// </summary>
        public const string FirmwareUpdateType = nameof(FirmwareUpdateType);
    }
}
