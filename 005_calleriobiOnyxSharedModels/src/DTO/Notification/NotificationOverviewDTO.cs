using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.Notification
{
	[Serializable]
	[ExcludeFromCodeCoverage]
	public class NotificationOverviewDTO
	{
		/// <summary>
		///  notification id
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// Properties of the notification.
		/// </summary>
		public Dictionary<string, string> Properties { get; set; }

		/// <summary>
		/// Category of the notification.
		/// </summary>
		public NotificationCategoryEnum Category { get; set; }

		/// <summary>
		/// Timestamp of the notification.
		/// </summary>
		public DateTime Timestamp { get; set; }

		/// <summary>
		/// ToString for NotificationOverviewDTO
		/// Does not print the whole properties dictionary, only the Id and the Timestamp
		/// </summary>
		/// <returns>String representation of a NotificationOverviewDTO object</returns>
		public override string ToString()
		{
			// Doubled braces print literal braces, giving e.g. "{Id=abc, Timestamp=...}";
			// Properties is left out on purpose.
			return
				$"{{{nameof(Id)}={Id}, {nameof(Timestamp)}={Timestamp}}}";
		}
	}

	public class NotificationOverviewDTOValidator : AbstractValidator<NotificationOverviewDTO> {
		public NotificationOverviewDTOValidator()
		{
			// Timestamps on or before this date fail, which also rejects the default DateTime.
			var minDate = new DateTime(2020, 1, 1);
			RuleFor(dto => dto.Properties).NotNull();
			RuleFor(dto => dto.Category).IsInEnum();
			// NotNull never fails on a non-nullable DateTime; only GreaterThan constrains the
			// value.
			RuleFor(dto => dto.Timestamp).NotNull().GreaterThan(minDate);
		}
	}
}
