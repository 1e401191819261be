
/*
 * Cache scopes 1 to 4, None 0, and All set apart at 100.
 */
namespace callerio.biOnyx.Shared.Models.DTO.FirmwareRollout
{
    public enum DbCacheTypes
    {
        None = 0,
        DlineDlineCombi  = 1,
        XlineXlineCombi  = 2,
        SlineXlineCombi  = 3,
        Gateway          = 4,
        All              = 100,
    }
}
