/*
 * Webhook symbols with EnumMember text. The unattributed aliases, in English and German, map onto
 * the five values, e.g. Tür onto Door and Garagentor onto Garage.
 */
using System.Runtime.Serialization;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
    public enum FunctionWebhookSymbol
    {
        [EnumMember(Value = "FunctionWebhook")]
        FunctionWebhook = 10,

        [EnumMember(Value = "Door")]
        Door = 20,

        [EnumMember(Value = "Garage")]
        Garage = 30,

        [EnumMember(Value = "Gate")]
        Gate = 40,

        [EnumMember(Value = "Alarm")]
        Alarm = 50,
        Alarmanlage = Alarm,
        GarageDoor = Garage,
        Garagentor = Garage,
        HTTP = FunctionWebhook,
        QR = FunctionWebhook,
        Tor = Gate,
        Tür = Door,
    }
}
