/*
 * Holds the same five integers as the internal Params, but as a public type.
 */
namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetDeviceInfo;

public class SetDeviceInfoArgs
{
    public int ProdDevTyp { get; set; }
    public int ProdDevSubTyp { get; set; }
    public int ProdDevLine { get; set; }
    public int ProdDevVar { get; set; }
    public int ProdDevSubVar { get; set; }
}
