/*
 * Request to enable the notification API, holding a key pair and a privacy-statement confirmation.
 */
using callerio.biOnyx.Shared.Models.DTO.System;

namespace callerio.biOnyx.Shared.Models.DTO.NotificationAPI
{
	public class EnableNotificationApiDto
	{
		public ThirdPartyKeyDto KeyPairDto { get; set; }
		public bool UserConfirmedDataPrivacyStatement { get; set; }
	}
}
