/*
 * Holds the push token, reports the device id and whether notifications are supported, builds a
 * DeviceInstallationDTO for a user object id, and raises TokenAcquired events.
 */
using System;
using callerio.biOnyx.Shared.Models.DTO.PushNotification;

namespace callerio.biOnyx.Mobile.Core.PushNotification
{
    public interface IDeviceInstallationService
    {
        string Token { get; set; }
        bool NotificationsSupported { get; }
        string GetDeviceId();

        DeviceInstallationDTO GetDeviceInstallation(Guid userObjectId);
        void SetTokenWithoutAcquiredEvent(string token);

        event EventHandler<TokenAcquiredEventArgs> TokenAcquired;
    }
}
