
/*
 * Access point kinds in steps of ten; Garage, Home and Private reuse existing values, so they add
 * no new kinds.
 */
namespace callerio.biOnyx.Shared.Models.DTO.AccessPoint
{
    [TypewriterEnabled]
    public enum AccessPointTypeEnum
    {
        Unknown = 0,

        Entrance = 10,
        GarageDoor = 20,
        Gate = 30,
        Garage = GarageDoor,
        Home = Entrance,
        Private = Entrance,
        VirtualAccessPoint = 34,
    }
}
