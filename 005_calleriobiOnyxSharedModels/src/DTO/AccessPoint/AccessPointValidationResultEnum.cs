
/*
 * Validation outcomes; Valid is 40, not 0, so a defaulted value reads as Unknown, never as
 * success.
 */
namespace callerio.biOnyx.Shared.Models.DTO.AccessPoint
{
    [TypewriterEnabled]
    public enum AccessPointValidationResultEnum
    {
        Unknown = 0,

        NameExists = 10,
        NoUnassignedIdentificationDevices = 20,
        NoFunctions = 30,

        Valid = 40,
        NameAlreadyUsed = NameExists,
    }
}
