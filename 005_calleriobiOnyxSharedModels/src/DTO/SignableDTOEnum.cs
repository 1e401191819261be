namespace callerio.biOnyx.Shared.Models.DTO
{
    /// <summary>
    /// Kind of DTO that is signed with the system key; the name is part of the signature key derivation.
    /// </summary>
    public enum SignableDTOEnum
    {
        None = 0,
        Invitation = 1,
        KeyRecovery = 2,
        SystemMapping = 3,
    }
}
