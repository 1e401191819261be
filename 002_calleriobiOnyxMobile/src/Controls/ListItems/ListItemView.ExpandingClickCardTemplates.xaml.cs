/*
 * Builds an ExpandingClickCard list item from a DataTemplate whose factory binds the card and an
 * inner ListCardContent to ListItemViewModel properties by name. The bindings name no source, so
 * they resolve against whatever BindingContext the created view receives. The two loaders realize
 * that template into a new view; the device-badge variant then adds badge bindings to the inner
 * content of the card it gets back.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Components;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    public partial class ListItemView : Xamarin.Forms.ContentView
    {
        private static DataTemplate CreateExpandingClickCardTemplate()
        {
            // The factory lambda runs on every CreateContent call, so each caller gets a separate
            // card with its own bindings rather than a shared instance.
            return new DataTemplate(() =>
            {
                var card = new ExpandingClickCard();
                card.SetBinding(View.MarginProperty, nameof(ListItemViewModel.Margin));
                card.SetBinding(Xamarin.Forms.Layout.PaddingProperty, nameof(ListItemViewModel.Padding));
                card.SetBinding(ExpandingClickCard.CommandProperty, nameof(ListItemViewModel.Command));
                card.SetBinding(ExpandingClickCard.CommandParameterProperty, nameof(ListItemViewModel.CommandParameter));
                card.SetBinding(VisualElement.IsEnabledProperty, nameof(ListItemViewModel.IsEnabled));
                card.SetBinding(VisualElement.IsVisibleProperty, nameof(ListItemViewModel.IsVisible));
                card.SetBinding(VisualElement.OpacityProperty, nameof(ListItemViewModel.Opacity));

                var content = new ListCardContent();
                content.SetBinding(ListCardContent.HasSubTextProperty, nameof(ListItemViewModel.HasSubText));
                content.SetBinding(ListCardContent.HeaderProperty, nameof(ListItemViewModel.Header));
                content.SetBinding(ListCardContent.ImageShapeProperty, nameof(ListItemViewModel.ImageShape));
                content.SetBinding(ListCardContent.ImageSourceProperty, nameof(ListItemViewModel.ImageSource));
                content.SetBinding(ListCardContent.InnerMarginProperty, nameof(ListItemViewModel.InnerMargin));
                content.SetBinding(ListCardContent.InnerPaddingProperty, nameof(ListItemViewModel.InnerPadding));
                content.SetBinding(ListCardContent.LineBreakModeProperty, nameof(ListItemViewModel.LineBreakMode));
                content.SetBinding(ListCardContent.MaxLinesProperty, nameof(ListItemViewModel.MaxLines));
                content.SetBinding(ListCardContent.NavigationImageSourceProperty, nameof(ListItemViewModel.NavigationImageSource));
                // The content binds Opacity by itself as well as through the card, so the same
                // view-model value is applied at both levels.
                content.SetBinding(VisualElement.OpacityProperty, nameof(ListItemViewModel.Opacity));
                content.SetBinding(ListCardContent.SubTextProperty, nameof(ListItemViewModel.SubText));

                // The device-badge loader depends on the ListCardContent being the card's Content.
                card.Content = content;
                return card;
            });
        }

        private static object LoadExpandingClickCardTemplate() => CreateExpandingClickCardTemplate().CreateContent();

        /// <summary>
        /// The expanding card with the device badge of the entry beside its image.
        /// </summary>
        private static object LoadExpandingClickCardWithDeviceBadgeTemplate()
        {
            // The cast holds because the template factory always returns an ExpandingClickCard.
            var card = (ExpandingClickCard)CreateExpandingClickCardTemplate().CreateContent();
            // Badge properties are bound only here; cards from the plain loader leave them
            // unbound. HasBadge follows HasDeviceBadge, not a same-named property.
            card.Content.SetBinding(ListCardContent.BadgeImageSourceProperty, nameof(ListItemViewModel.BadgeImageSource));
            card.Content.SetBinding(ListCardContent.HasBadgeProperty, nameof(ListItemViewModel.HasDeviceBadge));
            return card;
        }
    }
}
