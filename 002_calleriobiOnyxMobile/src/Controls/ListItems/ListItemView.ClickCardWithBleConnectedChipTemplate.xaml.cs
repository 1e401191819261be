/*
 * Builds, in code, a clickable card for a list item: a ListCardContent nested inside a ClickCard,
 * with a BLE-connected chip inside that content. Each property is bound by name to a
 * ListItemViewModel member, and the chip's visibility follows HasBleConnectedChip.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    public partial class ListItemView : ContentView
    {
        /// <summary>
        /// Creates a new, uncached view tree on every call.
        /// </summary>
        object LoadClickCardWithBleConnectedChipTemplate()
        {
            var card = new Cards.ClickCard();

            var listCardContentView = new Components.ListCardContent();
            var bleChipContent = new Chips.BleConnectedChip();

            // These bindings set only a Path and no Source, so they resolve against the
            // BindingContext the card inherits. nameof keeps the paths in step with
            // ListItemViewModel renames, but nothing checks the context's type.
            card.SetBinding(Cards.ClickCard.MarginProperty, new Binding { Path = nameof(ListItemViewModel.Margin) });
            card.SetBinding(Cards.ClickCard.PaddingProperty, new Binding { Path = nameof(ListItemViewModel.Padding) });
            card.SetBinding(Cards.ClickCard.CommandProperty, new Binding { Path = nameof(ListItemViewModel.Command) });
            card.SetBinding(Cards.ClickCard.CommandParameterProperty, new Binding { Path = nameof(ListItemViewModel.CommandParameter) });
            card.SetBinding(Cards.ClickCard.IsEnabledProperty, new Binding { Path = nameof(ListItemViewModel.IsEnabled) });
            card.SetBinding(Cards.ClickCard.IsVisibleProperty, new Binding { Path = nameof(ListItemViewModel.IsVisible) });

            // InnerMargin and InnerPadding space the content within the card, separately from the
            // card's own Margin and Padding.
            listCardContentView.SetBinding(Components.ListCardContent.MarginProperty, new Binding { Path = nameof(ListItemViewModel.InnerMargin) });
            listCardContentView.SetBinding(Components.ListCardContent.PaddingProperty, new Binding { Path = nameof(ListItemViewModel.InnerPadding) });
            listCardContentView.SetBinding(Components.ListCardContent.HeaderProperty, new Binding { Path = nameof(ListItemViewModel.Header) });
            listCardContentView.SetBinding(Components.ListCardContent.ImageShapeProperty, new Binding { Path = nameof(ListItemViewModel.ImageShape) });
            listCardContentView.SetBinding(Components.ListCardContent.ImageSourceProperty, new Binding { Path = nameof(ListItemViewModel.ImageSource) });
            listCardContentView.SetBinding(Components.ListCardContent.MaxLinesProperty, new Binding { Path = nameof(ListItemViewModel.MaxLines) });
            // The chip stays in the tree when HasBleConnectedChip is false and is only hidden.
            bleChipContent.SetBinding(Chips.BleConnectedChip.IsVisibleProperty, new Binding { Path = nameof(ListItemViewModel.HasBleConnectedChip) });

            listCardContentView.Content = bleChipContent;
            card.Content = listCardContentView;

            return card;
        }
    }
}
