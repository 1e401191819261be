/*
 * Builds the templates that render a list item as a switch card or a slider card, binding each
 * card's properties to named properties of its binding context; the loaders create one card
 * straight from a fresh template.
 */
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    public partial class ListItemView : ContentView
    {
        private static DataTemplate CreateSwitchCardTemplate()
        {
            // The lambda runs on each CreateContent call, so every item gets its own card; binding
            // paths are strings resolved at runtime, so a renamed item property leaves the card
            // value at its default.
            return new DataTemplate(() =>
            {
                var card = new SwitchCard();
                card.SetBinding(SwitchCard.CommandProperty, "Command");
                card.SetBinding(SwitchCard.CommandParameterProperty, "CommandParameter");
                card.SetBinding(SwitchCard.HeaderProperty, "Header");
                // The header style comes from the item's "Style" property.
                card.SetBinding(SwitchCard.HeaderStyleProperty, "Style");
                card.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");
                card.SetBinding(SwitchCard.IsToggledProperty, "IsToggled");
                card.SetBinding(VisualElement.OpacityProperty, "Opacity");
                return card;
            });
        }

        private static DataTemplate CreateSliderCardTemplate()
        {
            return new DataTemplate(() =>
            {
                var card = new SliderCard();
                card.SetBinding(SliderCard.CommandProperty, "Command");
                card.SetBinding(SliderCard.CommandParameterProperty, "CommandParameter");
                card.SetBinding(SliderCard.HeaderProperty, "Header");
                card.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");
                card.SetBinding(SliderCard.SliderStepProperty, "SliderStep");
                // The slider position binds to the item's "Value".
                card.SetBinding(SliderCard.SliderValueProperty, "Value");
                return card;
            });
        }

        /// <summary>
        /// Each call builds a new template and returns a new card, with nothing cached.
        /// </summary>
        private static object LoadSwitchCardTemplate() => CreateSwitchCardTemplate().CreateContent();

        private static object LoadSliderCardTemplate() => CreateSliderCardTemplate().CreateContent();
    }
}
