/*
 * Holds the serial string and the type integer, matching the internal Params fields.
 */
namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetSerialNumber;

public class SetSerialNumberArgs
{
    public string? ProdSn { get; set; }
    public int ProdSnTyp { get; set; }
}
