using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Shared.Extensions;
using System;
using System.Linq;
using System.Text;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan
{
    /// <summary>
    /// What production wrote into a chip, as the firmware update service shows it in its
    /// production parameters characteristic: position (uint16), unit type (uint16), device line
    /// (uint16), device type (uint16), each in the service's byte order, then the production serial
    /// as 16 ASCII digits.
    /// </summary>
    public sealed class ProductionParameters
    {
        private const int PositionOffset = 0;
        private const int UnitTypeOffset = 2;
        private const int DeviceLineOffset = 4;
        private const int DeviceTypeOffset = 6;
        private const int SerialOffset = 8;
        private const int SerialLength = 16;

        /// <summary>
        /// The length of a well-formed value.
        /// </summary>
        public const int Length = SerialOffset + SerialLength;

        /// <summary>
        /// The chip's place in the device; it selects the update channel.
        /// </summary>
        public int Position { get; }

        public DeviceUnitType UnitType { get; }

        public DeviceLine DeviceLine { get; }

        public DeviceTypeEnum DeviceType { get; }

        public string ProductionSerial { get; }

        public ProductionParameters(int position, DeviceUnitType unitType, DeviceLine deviceLine, DeviceTypeEnum deviceType, string productionSerial)
        {
            Position = position;
            UnitType = unitType;
            DeviceLine = deviceLine;
            DeviceType = deviceType;
            ProductionSerial = productionSerial;
        }

        /// <summary>
        /// Leaves result as it is and returns false when the value is too short, a field is not a
        /// defined enum member or the serial is not all digits.
        /// </summary>
        public static bool TryParse(byte[] data, Endianness endianness, ref ProductionParameters result)
        {
            if (data == null || data.Length < Length)
            {
                return false;
            }

            try
            {
                var position = data.Skip(PositionOffset).Take(2).ToArray().ToInt16(endianness);
                var unitType = (DeviceUnitType)data.Skip(UnitTypeOffset).Take(2).ToArray().ToInt16(endianness);
                var deviceLine = (DeviceLine)data.Skip(DeviceLineOffset).Take(2).ToArray().ToInt16(endianness);
                var deviceType = (DeviceTypeEnum)data.Skip(DeviceTypeOffset).Take(2).ToArray().ToInt16(endianness);
                var serial = Encoding.ASCII.GetString(data, SerialOffset, SerialLength);

                if (position < 0
                    || !Enum.IsDefined(typeof(DeviceUnitType), unitType)
                    || !Enum.IsDefined(typeof(DeviceLine), deviceLine)
                    || !Enum.IsDefined(typeof(DeviceTypeEnum), deviceType)
                    || !serial.All(char.IsDigit))
                {
                    return false;
                }

                result = new ProductionParameters(position, unitType, deviceLine, deviceType, serial);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
