/*
 * Release groups; Standard is 1, leaving 0 for an unset Unknown.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Cloudmanagement
{
    public enum ReleaseGroupType
    {
        Unknown = 0,
        Standard = 1,
        FwUpdateOpAuthImmediate = 2,
        FwUpdateOpByRma = 3,
    }
}
