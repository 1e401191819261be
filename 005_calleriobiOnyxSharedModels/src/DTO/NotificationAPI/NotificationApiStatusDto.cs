/*
 * Status of the notification API: on or off, plus an optional privacy confirmation date.
 */
using System;

namespace callerio.biOnyx.Shared.Models.DTO.NotificationAPI
{
	public class NotificationApiStatusDto
	{
		public bool IsEnabled { get; set; }
		public DateTime? DataPrivacyStatementConfirmationDate { get; set; }
	}
}
