
namespace callerio.biOnyx.Shared.Models.DTO.Function
{
    public enum FunctionTypeEnum
    {
        /// <summary>
        /// None is zero; FunctionWebhook corresponds to the webhook functions.
        /// </summary>
        None = 0,

        Door = 10,
        Garage = 20,
        Gate = 30,
        Alarm = 40,
        FunctionWebhook = 50,
        AlarmSystem = 51,
        DLineContact = 52,
        DigitalInput = 53,
        FunctionInternal = 54,
        GarageDoor = 55,
        Lock = 56,
        NoFunction = 57,
        Relay = 58,
        ThirdPartyFunction = 59,
        ToggleMaintenanceMode = 60,
        Undefined = 61,
        Unknown = 62,
        UnlockRFIDKey = 63,
        VirtualAccessPoint = 64,
    }
}
