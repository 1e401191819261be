namespace callerio.biOnyx.Mobile.FormsServices.DeviceReset
{
    /// <summary>
    /// State after Reset devices process.
    /// </summary>
    public class DeviceResetResult
    {
        /// <summary>
        /// Gets result of the process.
        /// </summary>
        public DeviceResetResultEnum Result { get; }

        /// <summary>
        /// Gets id of the reset device.
        /// </summary>
        public string? DeviceId { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceResetResult" /> class.
        /// </summary>
        /// <param name="result">Result of the process.</param>
        /// <param name="deviceId">Id of the reset device.</param>
        public DeviceResetResult(DeviceResetResultEnum result, string? deviceId)
        {
            this.Result = result;
            // No validation is done; a null id is accepted as given.
            this.DeviceId = deviceId;
        }
    }
}
