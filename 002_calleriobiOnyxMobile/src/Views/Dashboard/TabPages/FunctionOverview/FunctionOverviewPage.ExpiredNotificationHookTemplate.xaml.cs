/*
 * Builds in code a data template that shows an expired notification hook as a tappable card. Its
 * converter, icon and color are looked up first in the page's resources and then in the
 * application's. Taps run a command taken from the view model of the element named "Instance",
 * with the tapped item as the parameter.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.FunctionOverview
{
    public partial class FunctionOverviewPage : BasePage
    {
        #region Methods

        #region Instantiation

        /// <inheritdoc />
        /// <summary>
        ///     Initializes a new instance of the <see cref="FunctionOverviewPage" /> class.
        /// </summary>
        public FunctionOverviewPage()
        {
            // The XAML must be loaded before the template's factory runs, because
            // FindByName("Instance") and the page's Resources both come from it.
            InitializeComponent();
        }

        #endregion // Instantiation

        #region Templates

        /// <summary>
        ///     Creates the template that shows an expired notification hook as a tappable card.
        /// </summary>
        private DataTemplate CreateExpiredNotificationHookTemplate()
        {
            // The factory runs for each item the list creates, so every item gets its own card and
            // content.
            return new DataTemplate(() =>
            {
                var card = new ClickCard();
                // The source is the named element, not the item, so the command path goes through
                // that element's BindingContext.
                card.SetBinding(ClickCard.CommandProperty,
                    new Binding("BindingContext.ExpiredNotificationHookTappedCommand", source: FindByName("Instance")));
                // The path "." passes the whole bound item as the command parameter.
                card.SetBinding(ClickCard.CommandParameterProperty, new Binding("."));
                CompressedLayout.SetIsHeadless(card, false);
                card.HeightRequest = 100d;

                var content = new NotificationCardContent
                {
                    Padding = new Thickness(8d, 0d, 20d, 0d)
                };
                // The header text comes from the converter, which receives the whole item.
                content.SetBinding(NotificationCardContent.HeaderProperty,
                    new Binding(".", converter: (IValueConverter)GetStaticResource("InvalidWebhookInfoConverter")));
                content.ImageSource = (ImageSource)GetStaticResource("NotificationApiIcon");
                content.IsEnabled = true;
                content.IsVisible = true;
                content.LeftBorderColor = (Color)GetStaticResource("AccentColor");
                content.SetValue(NotificationCardContent.LineBreakModeProperty, LineBreakMode.WordWrap);
                content.VerticalOptions = LayoutOptions.FillAndExpand;

                card.Content = content;
                return card;
            });
        }

        /// <summary>
        ///     Looks up a resource in the page's resources and then in the application's resources.
        /// </summary>
        private object GetStaticResource(string key)
        {
            // Page resources are checked first, so a page key overrides an application key with
            // the same name.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // A key found in neither dictionary throws KeyNotFoundException when a card is built.
            return (Application.Current.Resources.TryGetValue(key, out var appResource) ? appResource : throw new KeyNotFoundException(key));
        }

        #endregion // Templates

        #endregion // Methods
    }
}
