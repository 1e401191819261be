/*
 * Builds, in code, a list-item template that nests a chip image inside a list card body inside a
 * clickable card, binding each layer to ListItemViewModel properties. Each CreateContent call runs
 * the factory lambda, so every item gets its own view tree bound to the BindingContext the host
 * assigns.
 */
using FFImageLoading.Forms;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Components;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    public partial class ListItemView : ContentView
    {
        private static DataTemplate CreateClickCardWithIconChipTemplate()
        {
            return new DataTemplate(() =>
            {
                var chipImage = new CachedImage
                {
                    HeightRequest = 20d,
                    HorizontalOptions = LayoutOptions.Start
                };
                // These bindings are by property name only, so they resolve against the item's
                // BindingContext at runtime; the chip shows only while HasIconChip is true.
                chipImage.SetBinding(VisualElement.IsVisibleProperty, nameof(ListItemViewModel.HasIconChip));
                chipImage.SetBinding(CachedImage.SourceProperty, nameof(ListItemViewModel.ChipImageSource), BindingMode.OneWay);

                var content = new ListCardContent();
                // InnerMargin and InnerPadding shape the card body, apart from Margin and Padding
                // on the outer card.
                content.SetBinding(View.MarginProperty, nameof(ListItemViewModel.InnerMargin));
                content.SetBinding(Xamarin.Forms.Layout.PaddingProperty, nameof(ListItemViewModel.InnerPadding));
                content.SetBinding(ListCardContent.HeaderProperty, nameof(ListItemViewModel.Header));
                content.SetBinding(ListCardContent.ImageShapeProperty, nameof(ListItemViewModel.ImageShape));
                content.SetBinding(ListCardContent.ImageSourceProperty, nameof(ListItemViewModel.ImageSource), BindingMode.OneWay);
                content.SetBinding(ListCardContent.MaxLinesProperty, nameof(ListItemViewModel.MaxLines));
                // The chip becomes the body's content through SetValue, not a binding.
                content.SetValue(ContentView.ContentProperty, chipImage);

                var card = new ClickCard();
                card.SetBinding(View.MarginProperty, nameof(ListItemViewModel.Margin));
                card.SetBinding(Xamarin.Forms.Layout.PaddingProperty, nameof(ListItemViewModel.Padding));
                card.SetBinding(ClickCard.CommandProperty, nameof(ListItemViewModel.Command));
                card.SetBinding(ClickCard.CommandParameterProperty, nameof(ListItemViewModel.CommandParameter));
                card.SetBinding(VisualElement.IsEnabledProperty, nameof(ListItemViewModel.IsEnabled));
                card.SetBinding(VisualElement.IsVisibleProperty, nameof(ListItemViewModel.IsVisible));
                card.SetValue(ContentView.ContentProperty, content);

                return card;
            });
        }

        /// <summary>
        /// Each call builds a fresh tree whose bindings take effect once a BindingContext is set.
        /// </summary>
        private static object LoadClickCardWithIconChipTemplate() => CreateClickCardWithIconChipTemplate().CreateContent();
    }
}
