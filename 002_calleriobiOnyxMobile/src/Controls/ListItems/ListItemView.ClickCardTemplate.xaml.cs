/*
 * Builds a clickable card for a list item, with every visual and behavioural property bound by
 * name to ListItemViewModel members. An inner ListCardContent shows the header, image and text
 * limits, and an outer ClickCard holds it and carries the command, enablement and visibility. Both
 * views are created fresh on each call.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Components;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    public partial class ListItemView : ContentView
    {
        private static object LoadClickCardTemplate()
        {
            // Bindings here name no source, so they resolve against whatever BindingContext this
            // view inherits from the card.
            var content = new ListCardContent();
            content.SetBinding(View.MarginProperty, nameof(ListItemViewModel.InnerMargin));
            content.SetBinding(Xamarin.Forms.Layout.PaddingProperty, nameof(ListItemViewModel.InnerPadding));
            content.SetBinding(ListCardContent.HeaderProperty, nameof(ListItemViewModel.Header));
            content.SetBinding(ListCardContent.ImageShapeProperty, nameof(ListItemViewModel.ImageShape));
            content.SetBinding(ListCardContent.ImageSourceProperty, nameof(ListItemViewModel.ImageSource));
            content.SetBinding(ListCardContent.MaxLinesProperty, nameof(ListItemViewModel.MaxLines));

            // The outer Margin and Padding bind to the card, while the Inner ones bind to the
            // content, so spacing is split between the two levels.
            var card = new ClickCard();
            card.SetBinding(View.MarginProperty, nameof(ListItemViewModel.Margin));
            card.SetBinding(Xamarin.Forms.Layout.PaddingProperty, nameof(ListItemViewModel.Padding));
            card.SetBinding(ClickCard.CommandProperty, nameof(ListItemViewModel.Command));
            card.SetBinding(ClickCard.CommandParameterProperty, nameof(ListItemViewModel.CommandParameter));
            card.SetBinding(VisualElement.IsEnabledProperty, nameof(ListItemViewModel.IsEnabled));
            card.SetBinding(VisualElement.IsVisibleProperty, nameof(ListItemViewModel.IsVisible));
            // The content is assigned directly rather than bound, so it stays fixed and takes its
            // BindingContext from the card.
            card.SetValue(ContentView.ContentProperty, content);

            return card;
        }
    }
}
