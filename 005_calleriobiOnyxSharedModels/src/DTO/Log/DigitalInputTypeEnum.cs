
/*
 * Input trigger kinds; PosEdge is 0, so it is the default.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Log
{
    public enum DigitalInputTypeEnum
    {
        PosEdge = 0,
        NegEdge = 1,
        Level = 2
    }
}
