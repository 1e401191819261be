/*
 * Holds a caller-supplied ProdSnTyp integer, the same field that Params serializes.
 */
namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetSerialNumber;

public class GetSerialNumberArgs
{
    public int ProdSnTyp { get; set; }
}
