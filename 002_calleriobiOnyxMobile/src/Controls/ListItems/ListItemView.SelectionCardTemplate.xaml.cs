/*
 * Builds the view for a selectable list item: an image-and-text content is wrapped in a selection
 * card, which is wrapped in a click card. Every property is bound by name to ListItemViewModel
 * members, so each resolves against whatever BindingContext the created view gets.
 */
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    public partial class ListItemView : ContentView
    {
        #region Templates

        /// <summary>
        /// Each call returns a new DataTemplate whose lambda runs again on every CreateContent, so
        /// no two items share view instances.
        /// </summary>
        private static DataTemplate CreateSelectionCardTemplate()
        {
            return new DataTemplate(() =>
            {
                var content = new ImageTextCardContent();
                content.SetBinding(ImageTextCardContent.HeaderProperty, nameof(ListItemViewModel.Header));
                content.SetBinding(ImageTextCardContent.ImageSourceProperty, nameof(ListItemViewModel.ImageSource));

                var selectionCard = new SelectionCard
                {
                    SelectionMode = CardSelectionModeEnum.Single,
                    Content = content
                };
                // TwoWay lets a selection made on the card write IsSelected back to the item,
                // while model changes still update the card.
                selectionCard.SetBinding(SelectionCard.IsSelectedProperty, nameof(ListItemViewModel.IsSelected), BindingMode.TwoWay);

                var clickCard = new ClickCard
                {
                    Content = selectionCard
                };
                // Layout, command, enabled and visible bindings sit on the outermost card, so they
                // govern the whole item.
                clickCard.SetBinding(View.MarginProperty, nameof(ListItemViewModel.Margin));
                clickCard.SetBinding(Xamarin.Forms.Layout.PaddingProperty, nameof(ListItemViewModel.Padding));
                clickCard.SetBinding(ClickCard.CommandProperty, nameof(ListItemViewModel.Command));
                clickCard.SetBinding(ClickCard.CommandParameterProperty, nameof(ListItemViewModel.CommandParameter));
                clickCard.SetBinding(VisualElement.IsEnabledProperty, nameof(ListItemViewModel.IsEnabled));
                clickCard.SetBinding(VisualElement.IsVisibleProperty, nameof(ListItemViewModel.IsVisible));

                return clickCard;
            });
        }

        #endregion

        /// <summary>
        /// Builds a fresh template and instantiates exactly one view from it per call.
        /// </summary>
        private static object LoadSelectionCardTemplate() => CreateSelectionCardTemplate().CreateContent();
    }
}
