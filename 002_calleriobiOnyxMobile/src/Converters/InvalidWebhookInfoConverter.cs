/*
 * Builds a hint text for a webhook summary that needs the user's attention, or null when none is
 * needed. Function webhook summaries are checked for changed functions and then for token expiry,
 * while notification hook summaries are checked only for expiry. The name of the integration or a
 * fixed label is inserted into a format string from Translations.
 */
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Shared.Models.DTO.NotificationAPI;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.Extensions;
using callerio.biOnyx.Shared.Models.Enums.ThirdParty;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Converters
{

    public class InvalidWebhookInfoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is FunctionWebhookSummaryDTO functionWebhookSummary)
            {
                // Third-party webhooks are named by their integration, and all others use the
                // generic HTTP calls title.
                var name = functionWebhookSummary.IsThirdParty() ? functionWebhookSummary.IntegrationName : Translations.HttpCallsTitle;
                var (isValid, isModified, isExpired) = functionWebhookSummary.IsValid();

                // The checks run in a fixed order: an update hint wins over a removal hint, and
                // both win over an expired-token message.
                if (isModified == FunctionWebhookSummaryDTO.ModificationStateEnum.AnyUpdated)
                {
                    return string.Format(CultureInfo.InvariantCulture, Translations.FunctionsUpdatedHint, name);
                }

                if (isModified == FunctionWebhookSummaryDTO.ModificationStateEnum.FunctionRemoved)
                {
                    return string.Format(CultureInfo.InvariantCulture, Translations.FunctionsRemovedHint, name);
                }

                // Any expiry state other than IsNotExpired asks the user to refresh the token.
                if (isExpired != WebhookExpiredEnum.IsNotExpired)
                {
                    return string.Format(CultureInfo.InvariantCulture, Translations.DoRefreshTokenMessage, name);
                }
            }

            // Notification hooks always use the notification API label as their name and report
            // only expiry.
            if (value is NotificationHookSummaryDto notificationHookSummaryDto)
            {
                var isExpired = notificationHookSummaryDto.IsExpired();
                if (isExpired != WebhookExpiredEnum.IsNotExpired)
                {
                    var name = Translations.NotificationApiLabel;
                    return string.Format(CultureInfo.InvariantCulture, Translations.DoRefreshTokenMessage, name);

                }

            }
            // Null, meaning no hint text, is returned for hooks that are neither changed nor
            // expired, for other types and for null input.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
