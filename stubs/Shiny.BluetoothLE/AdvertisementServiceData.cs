// Stands in for Shiny.BluetoothLE's AdvertisementServiceData (a service data advertisement field).
namespace Shiny.BluetoothLE
{
    public class AdvertisementServiceData
    {
        public AdvertisementServiceData(string uuid, byte[] data)
        {
            Uuid = BleUuid.Normalize(uuid);
            Data = data;
        }

        public string Uuid { get; }

        public byte[] Data { get; }
    }
}
