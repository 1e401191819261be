using System;
using System.Globalization;

namespace callerio.biOnyx.Shared.Models.DTO.Relay
{
    /// <summary>
    /// Action ids of relay operations: the relay number followed by one digit for the operation
    /// (0 close, 1 open, 2 open and close again), e.g. 32 for relay 3 opened as an impulse.
    /// </summary>
    public static class RelayOperationHelper
    {
        /// <summary>
        /// The operation of an action id.
        /// </summary>
        public static RelayOperationEnum GetRelayOperation(int actionId)
        {
            if (actionId < 0)
            {
                return RelayOperationEnum.NoFunction;
            }

            switch (actionId % 10)
            {
                case 0:
                    return RelayOperationEnum.Close;
                case 1:
                    return RelayOperationEnum.Open;
                case 2:
                    return RelayOperationEnum.OpenClose;
                default:
                    return RelayOperationEnum.NoFunction;
            }
        }

        /// <summary>
        /// The relay number of an action id.
        /// </summary>
        public static int GetRelayNumber(int actionId)
        {
            return actionId / 10;
        }

        /// <summary>
        /// The digit of an operation the device executes: 0 deactivated, 1 open (latched), 2 impulse.
        /// </summary>
        public static int GetDeviceFunctionAction(RelayOperationEnum relayOperation)
        {
            switch (relayOperation)
            {
                case RelayOperationEnum.Deactivate:
                    return 0;
                case RelayOperationEnum.OpenLatchPermanently:
                    return 1;
                case RelayOperationEnum.ImpulseOpenLatch:
                    return 2;
                default:
                    throw new InvalidOperationException($"RelayOperationHelper.GetDeviceFunctionAction: RelayOperation: {relayOperation} is not supported!");
            }
        }

        /// <summary>
        /// The action id of an operation on a relay.
        /// </summary>
        public static ushort GetActionId(int relayNumber, RelayOperationEnum relayOperation)
        {
            return Convert.ToUInt16($"{relayNumber}{GetDeviceFunctionAction(relayOperation)}", CultureInfo.InvariantCulture);
        }
    }
}
