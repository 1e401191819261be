
/*
 * Relay operations: three actions in tens, plus None 0; the rest are aliases. Open, ActivationOnly
 * and OpenLatchPermanently equal Activate, while Pulse, Momentary, Impulse3 and ImpulseOpenLatch
 * equal ActivateDeactivate (30). Output equals None.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Relay
{
    public enum RelayOperationEnum
    {
        None = 0,
        Activate = 10,
        Deactivate = 20,
        ActivateDeactivate = 30,
        ActivationAndDeactivation = ActivateDeactivate,
        ActivationOnly = Activate,
        Close = Deactivate,
        DeactivationOnly = Deactivate,
        Momentary = ActivateDeactivate,
        NoFunction = None,
        NoOperation = None,
        Open = Activate,
        OpenClose = ActivateDeactivate,
        Pulse = ActivateDeactivate,
        Undefined = None,
        ActivateAndDeactivate = ActivateDeactivate,
        Deactivated = Deactivate,
        OpenLatchPermanently = Activate,
        ImpulseOpenLatch = ActivateDeactivate,
        Impulse3 = ActivateDeactivate,
        Output = None,
    }
}
