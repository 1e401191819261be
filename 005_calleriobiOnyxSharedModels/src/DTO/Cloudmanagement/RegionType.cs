
/*
 * Deployment regions numbered 1 to 5, with Unknown 0 as the default.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Cloudmanagement
{
    [TypewriterEnabled]
    public enum RegionType
    {
        Unknown = 0,
        Prod = 1,
        Dev = 2,
        Test = 3,
        Ft = 4,
        PreProd = 5,
    }
}
