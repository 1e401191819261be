namespace callerio.biOnyx.Device.DeviceCommunication.Clients
{
    using System.Threading.Tasks;
    using callerio.biOnyx.Shared.Models.IoT.Messages.SharedDocuments;

    /// <summary>
    /// Sets shared documents on a device; the outcome comes back as a bool, failures do not throw.
    /// </summary>
    public interface ISharedDocumentChannelClient {
        /// <summary>
        /// Sends the device rules document.
        /// </summary>
        /// <returns>true if the document was sent.</returns>
        Task<bool> SetDeviceRulesAsync(DeviceRulesSharedDocumentContent deviceRules);
    }
}
