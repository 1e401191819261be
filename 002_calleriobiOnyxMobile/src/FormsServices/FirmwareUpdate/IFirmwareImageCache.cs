/*
 * Caches firmware image streams. Both methods identify an image by the same four values (unit
 * type, acquisition type, controller type and image name), so a load finds only what a write
 * stored under identical values. Each method accepts an optional cancellation token.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.Device;

namespace callerio.biOnyx.Mobile.FormsServices.FirmwareUpdate
{
    public interface IFirmwareImageCache
    {
        Task WriteFirmwareImageToCacheAsync(DeviceUnitType deviceUnitType, DeviceTypeEnum acquisitionType, DeviceTypeEnum controllerType, string firmwareImageName, Stream firmwareImageStream, CancellationToken token = default);
        Task<Stream> LoadFirmwareImageFromCacheAsync(DeviceUnitType deviceUnitType, DeviceTypeEnum acquisitionType, DeviceTypeEnum controllerType, string firmwareImageName, CancellationToken token = default);
    }
}
