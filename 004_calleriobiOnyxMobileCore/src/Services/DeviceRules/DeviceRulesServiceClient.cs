using callerio.biOnyx.Shared.Models;
using callerio.biOnyx.Shared.Models.DTO.Relay;
using System;
using System.Globalization;

namespace callerio.biOnyx.Mobile.Core.Services.DeviceRules
{
    public static class DeviceRulesServiceClient
    {
        public static ushort GenerateActionId(int relayNumber, RelayOperationEnum relayOperation)
        {
            var operation = RelayOperationHelper.GetDeviceFunctionAction(relayOperation);
            // Digits are concatenated, not added: relay 3 with action 12 gives "312", so 312.
            // Convert.ToUInt16 throws OverflowException above 65535 and FormatException for a
            // negative relay number.
            return Convert.ToUInt16(string.Format("{0}{1}", relayNumber, operation), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Offset is fixed at one with no range check: relay 6 maps to input 7.
        /// </summary>
        public static int GetDigitalInputNumber(int relayNumber)
        {
            //Plus one because of inverted. Inverted Signal is From 1 to 8
            //6 is for digital output 6 (relay number six) is the digital input 7
            //6 +1 =7
            return (relayNumber + 1);
        }
    }
}
