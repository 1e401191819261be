// Stands in for Shiny.BluetoothLE's ManufacturerData (the manufacturer specific advertisement field).
namespace Shiny.BluetoothLE
{
    public class ManufacturerData
    {
        public ManufacturerData(ushort companyId, byte[] data)
        {
            CompanyId = companyId;
            Data = data;
        }

        /// <summary>
        /// The company identifier, as the first two (little-endian) bytes of the field.
        /// </summary>
        public ushort CompanyId { get; }

        /// <summary>
        /// The bytes after the company identifier.
        /// </summary>
        public byte[] Data { get; }
    }
}
