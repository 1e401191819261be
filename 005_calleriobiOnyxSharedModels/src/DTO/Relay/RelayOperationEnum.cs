
namespace callerio.biOnyx.Shared.Models.DTO.Relay
{
    public enum RelayOperationEnum
    {
        /// <summary>
        /// ActivateDeactivate has a value of its own and is not a combination of bits.
        /// </summary>
        None = 0,
        Activate = 10,
        Deactivate = 20,
        ActivateDeactivate = 30
    }
}
