
/*
 * Function kinds in tens from Door to FunctionWebhook, with None 0 as the default. Aliases map
 * onto these, e.g. Lock, Unknown and Undefined equal None; VirtualAccessPoint is a separate 64.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Function
{
    public enum FunctionTypeEnum
    {
        None = 0,

        Door = 10,
        Garage = 20,
        Gate = 30,
        Alarm = 40,
        FunctionWebhook = 50,
        AlarmSystem = Alarm,
        DLineContact = Door,
        DigitalInput = Door,
        FunctionInternal = FunctionWebhook,
        GarageDoor = Garage,
        Lock = None,
        NoFunction = None,
        Relay = Alarm,
        ThirdPartyFunction = FunctionWebhook,
        ToggleMaintenanceMode = Alarm,
        Undefined = None,
        Unknown = None,
        UnlockRFIDKey = Door,
        VirtualAccessPoint = 64,
    }
}
