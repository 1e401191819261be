/*
 * Localization helpers. One builds a language-specific web link from the current culture, others
 * map relay function and operation enums to translated labels, and ResourceManager extensions look
 * up a string as a resource key and fall back to the text itself.
 */
using System;
using System.Globalization;
using System.Resources;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.Relay;

namespace callerio.biOnyx.Mobile.Core.Localization
{
	public static class LocalizationHelper
	{
		/// <summary>
		/// A single leading slash is dropped so the result has one separator, so "/help" under a
		/// German culture gives domain + "de/help". A null subUrl yields the domain plus the
		/// language and a trailing slash.
		/// </summary>
		public static string LocalizeLink(string subUrl, string domain = "https://www.doorvendor.example/")
		{
			if (subUrl?.Length > 0 && subUrl.Substring(0, 1).Equals("/", StringComparison.Ordinal))
			{
				subUrl = subUrl.Remove(0, 1);
			}

			return domain + CultureInfo.CurrentCulture.TwoLetterISOLanguageName + "/" + subUrl;
		}

		/// <summary>
		/// Maintenance-mode toggles get activate or deactivate labels. Every other function type
		/// gets open or close labels, with ActivationAndDeactivation also shown as open. An
		/// unmatched operation returns an empty string.
		/// </summary>
		public static string GetRelayFunctionName(FunctionTypeEnum functionType, RelayOperationEnum relayOperation)
		{
			string text = string.Empty;

			if (functionType == FunctionTypeEnum.ToggleMaintenanceMode)
			{
				if (relayOperation == RelayOperationEnum.ActivationOnly)
				{
					text = Translations.RelayActivate;
				}
				else if (relayOperation == RelayOperationEnum.DeactivationOnly)
				{
					text = Translations.RelayDeactivate;
				}
				else if (relayOperation == RelayOperationEnum.ActivationAndDeactivation)
				{
					text = Translations.RelayActivateDeactivate;
				}
			}
			else if (relayOperation == RelayOperationEnum.ActivationOnly)
			{
				text = Translations.RelayOpen;
			}
			else if (relayOperation == RelayOperationEnum.DeactivationOnly)
			{
				text = Translations.RelayClose;
			}
			else if (relayOperation == RelayOperationEnum.ActivationAndDeactivation)
			{
				text = Translations.RelayOpen;
			}

			return text;
		}

		public static string GetRelayOperationName(RelayOperationEnum operation)
		{
			switch (operation)
			{
				case RelayOperationEnum.ActivationOnly:
					return Translations.RelayOpen;
				case RelayOperationEnum.DeactivationOnly:
					return Translations.RelayClose;
				case RelayOperationEnum.ActivationAndDeactivation:
					return Translations.RelayOpen;
				// Unlike GetRelayFunctionName, an unknown operation gets a no-function label
				// instead of an empty string.
				default:
					return Translations.RelayNoFunction;
			}
		}

		public static string TryTranslateFormat(this ResourceManager resourceManager, string? format, params object?[] args)
		{
			if (resourceManager is null)
			{
				throw new ArgumentNullException(nameof(resourceManager));
			}

			if (format is null)
			{
				throw new ArgumentNullException(nameof(format));
			}

			// The format itself is first treated as a resource key, and a missing key leaves it
			// unchanged.
			var formatted = string.Format(TryTranslateString(resourceManager, format), args);

			// Additionally translate the formatted string in case it contains nested format strings.
			return TryTranslateString(resourceManager, formatted);
		}

		public static string? TryTranslateString(this ResourceManager resourceManager, string? text)
		{
			if (resourceManager is null)
			{
				throw new ArgumentNullException(nameof(resourceManager));
			}

			// GetString uses the current UI culture and returns null for a missing key, in which
			// case the input text is returned unchanged.
			return text is null ? null : (resourceManager.GetString(text) ?? text);
		}

	}
}
