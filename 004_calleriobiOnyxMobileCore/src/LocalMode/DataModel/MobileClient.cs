/*
 * Describes one client installation bound to a user: its reported device name and type, plus a
 * reference to the access token issued to it.
 */
namespace callerio.biOnyx.Mobile.Core.LocalMode.DataModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken;

    public sealed class MobileClient : callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Base.EntityModel<Guid>
    {
        [Required]
        [StringLength(maximumLength: 50, MinimumLength = 1)]
        public string DeviceName { get; set; }

        [Required]
        [StringLength(maximumLength: 50, MinimumLength = 1)]
        public string DeviceType { get; set; }

        public TokenReference AccessToken { get; set; }

        public MobileClient(Guid id)
            : base(id)
        {
            // Both strings start empty and fail their 1–50 length rule until they are filled, as
            // ExchangeInvitationTokenAsync does from the device info.
            this.DeviceName = string.Empty;
            this.DeviceType = string.Empty;
            // Null means no access token. LocalModeSystem only demands a Smartphone access
            // property once this is set.
            this.AccessToken = null;
        }
    }
}
