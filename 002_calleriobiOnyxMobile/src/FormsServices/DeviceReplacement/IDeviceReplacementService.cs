using System.Collections.Generic;
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Models.DTO.Device;
namespace callerio.biOnyx.Mobile.FormsServices.DeviceReplacement
{
    /// <summary>
    /// Follow-up steps run after a device has been swapped for a replacement.
    /// </summary>
    public interface IDeviceReplacementService
    {
        /// <summary>
        /// Apply post replacement action on provided device
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="secondaryDevices">Optional: In case of locking/combilock device provide additional device id(s)</param>
        /// <returns></returns>
        Task ApplyPostReplacementActionAsync(string deviceId, IEnumerable<string> secondaryDevices);
        /// <summary>
        /// Apply post replacement action on all devices provided by SynchronizeAsync(null)
        /// </summary>
        /// <returns></returns>
        Task ApplyAllPostReplacementActionAsync();

        /// <summary>
        /// Runs the steps for one replacement described by the DTO.
        /// </summary>
        Task DoPostReplacementActionsAsync(ReplaceCombinationDeviceDTO replaceDeviceDTO);
    }
}
