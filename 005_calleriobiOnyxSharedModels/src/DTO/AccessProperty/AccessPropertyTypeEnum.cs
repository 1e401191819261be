namespace callerio.biOnyx.Shared.Models.DTO.AccessProperty
{
    [TypewriterEnabled]
    public enum AccessPropertyTypeEnum
    {
        Unknown = 0,
        /// <summary>
        /// These numbers match FunctionTriggerSourceType, so the two enums convert by value.
        /// </summary>
        Finger = 10,
        Smartphone = 20,
        BleFob = 30,
        RfidCard = 40,
        DigitalInput = 50
    }
}
