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

    public class UpdateAlexaSmartLockStateResponseDTO
    {
        public bool Success { get; set; }
    }
}
