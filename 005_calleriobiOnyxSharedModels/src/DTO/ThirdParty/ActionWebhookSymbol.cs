/*
 * EnumMember fixes each symbol's serialized text, so renaming a member leaves the stored text
 * unchanged; no member is 0.
 */
using System.Runtime.Serialization;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
    public enum ActionWebhookSymbol
    {
        [EnumMember(Value = "ActionWebhook")]
        ActionWebhook = 10,

        [EnumMember(Value = "Door")]
        Door = 20,

        [EnumMember(Value = "Garage")]
        Garage = 30,

        [EnumMember(Value = "Gate")]
        Gate = 40,

        [EnumMember(Value = "Alarm")]
        Alarm = 50
    }
}
