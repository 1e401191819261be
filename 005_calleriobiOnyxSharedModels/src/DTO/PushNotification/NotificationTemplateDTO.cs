/*
 * Builds push-notification templates, each an id plus a JSON body, for Firebase (FCM) and Apple
 * (APNS). Each factory returns two templates: one for the given template name and language, and
 * one shared "silent" template. Data payloads are key/value pairs whose values are $(...) tokens.
 * The validator requires only a non-empty Id and Body.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using FluentValidation;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.DTO.PushNotification
{
	[ExcludeFromCodeCoverage]
	public class NotificationTemplateDTO
	{
		public string Id { get; set; }
		public string Body { get; set; }

		public static List<NotificationTemplateDTO> CreateFCM(string templateName, string language)
		{
			// Unsupported languages fall back to "en", so CreateFCM("alarm", "xx") gives Id
			// "alarm_en" when "xx" is not in SupportedLanguages.
			if (!SharedConstants.General.SupportedLanguages.Contains(language))
				language = "en";

			var fcm = new FirebaseNotification(language, CreateDataPayLoad());
			var silentFcm = new SilentFirebaseNotification(CreateSilentDataPayLoad());

			return new List<NotificationTemplateDTO>
			{
				new NotificationTemplateDTO
				{
					Id = templateName + "_" + language,
					Body = JsonConvert.SerializeObject(fcm)
				},
				new NotificationTemplateDTO
				{
					Id = "silent",
					Body = JsonConvert.SerializeObject(silentFcm)
				}
			};
		}

		public static List<NotificationTemplateDTO> CreateAPNS(string templateName, string language)
		{
			if (!SharedConstants.General.SupportedLanguages.Contains(language))
				language = "en";

			var apns = new ApnsConfiguration(language, CreateDataPayLoad());
			// The APNS silent template is built with no data payload, unlike the FCM one, which
			// uses CreateSilentDataPayLoad.
			var silentApns = new SilentApnsConfiguration();

			return new List<NotificationTemplateDTO>
			{
				new NotificationTemplateDTO
				{
					Id = templateName + "_" + language,
					Body = JsonConvert.SerializeObject(apns)
				},
				new NotificationTemplateDTO
				{
					Id = "silent",
					Body = JsonConvert.SerializeObject(silentApns)
				}
			};
		}

		private static (string, string)[] CreateDataPayLoad()
		{
			return new[]
			{
				("systemId", "$(systemId)"),
				("notificationType", "$(notificationType)")
			};
		}
		/// <summary>
		/// Adds silentPayloadJson to the two base pairs, giving three entries.
		/// </summary>
		private static (string, string)[] CreateSilentDataPayLoad()
		{
			return CreateDataPayLoad().Append(("silentPayloadJson", "$(silentPayloadJson)")).ToArray();
		}
	}
	
	public class NotificationTemplateDTOValidator : AbstractValidator<NotificationTemplateDTO>
	{
		public NotificationTemplateDTOValidator()
		{
			RuleFor(dto => dto.Id).NotEmpty();
			RuleFor(dto => dto.Body).NotEmpty();
		}
	}
}
