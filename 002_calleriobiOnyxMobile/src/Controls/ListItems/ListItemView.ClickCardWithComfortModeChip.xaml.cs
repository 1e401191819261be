/*
 * Builds a clickable list card containing a comfort-mode chip, with every dynamic property bound
 * by name to ListItemViewModel. The bindings have no explicit source, so they resolve against
 * whatever BindingContext the returned view carries or inherits. The chip sits inside a list card
 * content, which sits inside a click card, and the outer card is returned.
 */
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Chips;
using callerio.biOnyx.Mobile.Controls.Components;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    public partial class ListItemView : ContentView
    {
        public object LoadClickCardWithComfortModeChipTemplate()
        {
            var comfortModeChip = new ComfortModeChip();
            // The chip is always created and only hidden or shown, so the layout tree stays the
            // same for every item.
            comfortModeChip.SetBinding(VisualElement.IsVisibleProperty, nameof(ListItemViewModel.HasComfortModeChip));

            var content = new ListCardContent();
            // The inner view takes InnerMargin and InnerPadding, and the card takes Margin and
            // Padding, so spacing can be set at both levels.
            content.SetBinding(View.MarginProperty, nameof(ListItemViewModel.InnerMargin));
            content.SetBinding(Xamarin.Forms.Layout.PaddingProperty, nameof(ListItemViewModel.InnerPadding));
            content.SetBinding(ListCardContent.HeaderProperty, nameof(ListItemViewModel.Header));
            content.SetBinding(ListCardContent.ImageShapeProperty, nameof(ListItemViewModel.ImageShape));
            content.SetBinding(ListCardContent.ImageSourceProperty, nameof(ListItemViewModel.ImageSource));
            content.SetBinding(ListCardContent.MaxLinesProperty, nameof(ListItemViewModel.MaxLines));
            // The chip is assigned directly rather than bound, so it is fixed for this template.
            content.SetValue(ContentView.ContentProperty, comfortModeChip);

            var card = new ClickCard();
            card.SetBinding(View.MarginProperty, nameof(ListItemViewModel.Margin));
            card.SetBinding(Xamarin.Forms.Layout.PaddingProperty, nameof(ListItemViewModel.Padding));
            // The command sits on the outer card, so a tap anywhere on it invokes Command with
            // CommandParameter.
            card.SetBinding(ClickCard.CommandProperty, nameof(ListItemViewModel.Command));
            card.SetBinding(ClickCard.CommandParameterProperty, nameof(ListItemViewModel.CommandParameter));
            // Enabled and visible states are bound only on the card, and they govern the whole
            // nested tree.
            card.SetBinding(VisualElement.IsEnabledProperty, nameof(ListItemViewModel.IsEnabled));
            card.SetBinding(VisualElement.IsVisibleProperty, nameof(ListItemViewModel.IsVisible));
            card.SetValue(ContentView.ContentProperty, content);

            return card;
        }
    }
}
