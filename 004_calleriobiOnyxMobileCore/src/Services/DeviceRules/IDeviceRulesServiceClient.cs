/*
 * Declares two asynchronous triggers that update the device rules shared document, either
 * system-wide or for one device.
 */
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.DeviceRules
{
    public interface IDeviceRulesServiceClient
    {
        Task UpdateDeviceRulesSharedDocumentForCurrentSystemAsync();
        Task UpdateDeviceRulesSharedDocumentByDeviceIdAsync(string deviceId);
    }
}
