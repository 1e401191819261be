namespace callerio.biOnyx.Shared.Models.DTO.Alexa
{
    /// <summary>
    /// Asks the cloud to report the lock state of a relay to Alexa.
    /// </summary>
    public class UpdateAlexaSmartLockStateRequestDTO
    {
        public int RelayNumber { get; set; }
        public bool IsLocked { get; set; }
    }

    /// <summary>
    /// Whether the lock state Alexa knows changed, and the status code of the report.
    /// </summary>
    public class UpdateAlexaSmartLockStateResponseDTO
    {
        public bool DidUpdateSmartLockState { get; set; }
        public int? ResponseStatus { get; set; }
    }
}
