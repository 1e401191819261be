/*
 * Payload keys for function notifications, and the enum naming what triggered a function.
 */
using System.Diagnostics.CodeAnalysis;

namespace callerio.biOnyx.Shared.Models.DTO.PushNotification
{
    [ExcludeFromCodeCoverage] 
    public static class FunctionNotificationTemplateKeys
    {
        public const string Title = "title_{0}";
        public const string Title_Legacy = "title";
        public const string Message = "message_{0}";
        public const string SystemId = "systemId";
        /// <summary>
        /// The key text triggerTyp is the same as in
        /// SilentFunctionNotificationTemplateKeys.TriggerType.
        /// </summary>
        public const string TriggerType = "triggerTyp";
    }

    /// <summary>
    /// Trigger sources reuse the AccessPropertyTypeEnum numbers 10 to 50 for the same names, so a
    /// cast keeps the meaning; AppUserOrAdmin 5 and SmartHomeConnection 100 are added.
    /// </summary>
    public enum FunctionTriggerSourceType
    {
        Unknown = 0,
        AppUserOrAdmin = 5,
        Finger = 10,
        Smartphone = 20,
        BleFob = 30,
        RfidCard = 40,
        DigitalInput = 50,
        SmartHomeConnection = 100,
        Ble = BleFob,
        ButtonCloud = DigitalInput,
        InWallCard = Finger,
        InWallPinCode = Smartphone,
        InWallTransponder = BleFob,
        Mobile = Smartphone,
        PassageMedium = RfidCard,
        Rfid = RfidCard,
        SmartHomeServer = SmartHomeConnection,
        User = AppUserOrAdmin,
    }
}
