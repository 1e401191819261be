using System;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.UserInteraction
{
    /// <summary>
    /// Tells the user that a device did not answer in time.
    /// </summary>
    public interface IDeviceCommunicationFailureService
    {
        Task HandleDeviceCommunicationTimedOutAsync(string deviceId, bool showInfoPopup, Exception ex);
    }
}
