// Stands in for Shiny.BluetoothLE's GattCharacteristicResult (the outcome of a read, write or notification).
namespace Shiny.BluetoothLE
{
    public class GattCharacteristicResult
    {
        public GattCharacteristicResult(IGattCharacteristic characteristic, byte[] data)
        {
            Characteristic = characteristic;
            Data = data;
        }

        public IGattCharacteristic Characteristic { get; }

        public byte[] Data { get; }
    }
}
