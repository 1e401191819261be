namespace callerio.biOnyx.Shared.Models.DTO.Function
{
    public static class FunctionTypeEnumExtensions
    {
        /// <summary>
        /// Functions that switch a relay of a controller.
        /// </summary>
        public static bool IsRelayFunction(this FunctionTypeEnum type)
        {
            switch (type)
            {
                case FunctionTypeEnum.Door:
                case FunctionTypeEnum.Garage:
                case FunctionTypeEnum.Gate:
                case FunctionTypeEnum.Alarm:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Functions that call a webhook instead of switching a relay.
        /// </summary>
        public static bool IsFunctionWebhookFunction(this FunctionTypeEnum type)
        {
            return type == FunctionTypeEnum.FunctionWebhook || type == FunctionTypeEnum.ThirdPartyFunction;
        }
    }
}
