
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
        FunctionWebhook = 50
    }
}
