/*
 * Builds, in code, a data template for expired webhook items, where each item becomes a tappable
 * card holding a notification-style header. Tapping a card sends the item to a command on the view
 * model of the element named "Instance". Styling values come from a resource lookup that checks
 * the page first and then the application.
 */
using System.Collections.Generic;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Components;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.FunctionOverview
{
    public partial class FunctionOverviewPage : callerio.biOnyx.Mobile.Common.Pages.BasePage
    {
        private DataTemplate CreateExpiredWebhookTemplate()
        {
            // The factory runs once per displayed item, so each item gets its own card and content
            // objects.
            return new DataTemplate(() =>
            {
                var card = new ClickCard();
                // The command is read from the named element's binding context, not from the item.
                card.SetBinding(ClickCard.CommandProperty, new Binding("BindingContext.ExpiredWebhookTappedCommand", source: this.FindByName<object>("Instance")));
                // Passes the whole item as the command parameter.
                card.SetBinding(ClickCard.CommandParameterProperty, new Binding("."));
                CompressedLayout.SetIsHeadless(card, false);
                card.HeightRequest = 100d;

                var content = new NotificationCardContent();
                content.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(8d, 0d, 20d, 0d));
                // The converter turns the whole item into the header text.
                content.SetBinding(NotificationCardContent.HeaderProperty, new Binding(".", converter: (IValueConverter)LookupStaticResource("InvalidWebhookInfoConverter")));
                content.ImageSource = (ImageSource)LookupStaticResource("SmartHomeConnectIcon");
                content.IsEnabled = true;
                content.IsVisible = true;
                content.LeftBorderColor = (Color)LookupStaticResource("AccentColor");
                content.SetValue(NotificationCardContent.LineBreakModeProperty, LineBreakMode.WordWrap);
                content.VerticalOptions = LayoutOptions.FillAndExpand;

                card.Content = content;
                return card;
            });
        }

        private object LookupStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // Page resources win over application resources with the same key, and a key missing
            // from both throws.
            return (Application.Current.Resources.TryGetValue(key, out var appResource) ? appResource : throw new KeyNotFoundException(key));
        }
    }
}
