/*
 * Builds the card templates for the access-property and identification list items. Each template
 * wraps a content view in a ClickCard and binds both to ListItemViewModel members by name, so
 * values come from whatever binding context each created card receives. The Load methods create
 * one card from a fresh template.
 */
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    public partial class ListItemView : ContentView
    {
        private static DataTemplate CreateAccessPropertyTemplate()
        {
            return new DataTemplate(() =>
            {
                var content = new SingleLineAccessPropertyCardContent
                {
                    Padding = new Thickness(8, 0, 20, 0)
                };
                // Binding paths are property names resolved against the card's BindingContext when
                // it is set; nameof keeps them matching the view model's property names.
                content.SetBinding(SingleLineAccessPropertyCardContent.AccessPropertyCountProperty, nameof(ListItemViewModel.AccessPropertyCount));
                content.SetBinding(SingleLineAccessPropertyCardContent.AccessPropertyImageProperty, nameof(ListItemViewModel.ImageSource));
                content.SetBinding(SingleLineAccessPropertyCardContent.AccessPropertyNameProperty, nameof(ListItemViewModel.Header));

                var card = new ClickCard();
                card.SetBinding(ClickCard.CommandProperty, nameof(ListItemViewModel.Command));
                card.Content = content;
                return card;
            });
        }

        private static DataTemplate CreateIdentificationTemplate()
        {
            return new DataTemplate(() =>
            {
                var content = new IdentificationCardContent();
                content.SetBinding(IdentificationCardContent.IdentificationImageProperty, nameof(ListItemViewModel.ImageSource));
                content.SetBinding(IdentificationCardContent.IdentificationSubTextProperty, nameof(ListItemViewModel.SubText));
                content.SetBinding(IdentificationCardContent.IdentificationTextProperty, nameof(ListItemViewModel.Header));
                // Command is bound on both the content and the card, so each receives the view
                // model's command.
                content.SetBinding(IdentificationCardContent.CommandProperty, nameof(ListItemViewModel.Command));

                var card = new ClickCard();
                card.SetBinding(ClickCard.CommandProperty, nameof(ListItemViewModel.Command));
                // Only the identification card binds its size to the view model; the
                // access-property card is sized by its layout.
                card.SetBinding(VisualElement.HeightRequestProperty, nameof(ListItemViewModel.HeightRequest));
                card.SetBinding(VisualElement.WidthRequestProperty, nameof(ListItemViewModel.WidthRequest));
                card.Content = content;
                return card;
            });
        }

        /// <summary>
        /// Each call builds a new DataTemplate and returns one new card typed as object, so callers
        /// must cast it.
        /// </summary>
        private static object LoadAccessPropertyClickCardTemplate() => CreateAccessPropertyTemplate().CreateContent();

        private static object LoadIdentificationCardTemplate() => CreateIdentificationTemplate().CreateContent();
    }
}
