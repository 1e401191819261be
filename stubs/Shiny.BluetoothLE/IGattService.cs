// Stands in for Shiny.BluetoothLE's IGattService (a GATT service of a connected peripheral).
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Shiny.BluetoothLE
{
    public interface IGattService
    {
        IPeripheral Peripheral { get; }

        string Uuid { get; }

        /// <summary>
        /// Discovers the characteristics of this service.
        /// </summary>
        Task<IList<IGattCharacteristic>> GetCharacteristicsAsync(CancellationToken cancelToken = default);
    }
}
