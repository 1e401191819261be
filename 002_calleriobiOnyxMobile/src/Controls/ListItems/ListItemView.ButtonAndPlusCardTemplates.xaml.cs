/*
 * Builds the Xamarin.Forms item templates for button-style and plus-card-style list items, binding
 * each view's properties by name to ListItemViewModel members. The two Load methods build a
 * template and instantiate it at once, returning the view. Bindings resolve against whatever
 * BindingContext the created view later receives.
 */
using callerio.biOnyx.Mobile.Controls.Cards;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    public partial class ListItemView : ContentView
    {
        private static DataTemplate CreateButtonItemTemplate()
        {
            // The factory lambda runs on every CreateContent call, so each item gets its own
            // Button instance.
            return new DataTemplate(() =>
            {
                var button = new Button();
                button.SetBinding(View.MarginProperty, nameof(ListItemViewModel.Margin));
                button.SetBinding(Button.PaddingProperty, nameof(ListItemViewModel.Padding));
                button.SetBinding(Button.CommandProperty, nameof(ListItemViewModel.Command));
                button.SetBinding(Button.CommandParameterProperty, nameof(ListItemViewModel.CommandParameter));
                button.SetBinding(Button.ImageSourceProperty, nameof(ListItemViewModel.ImageSource));
                button.SetBinding(VisualElement.IsEnabledProperty, nameof(ListItemViewModel.IsEnabled));
                button.SetBinding(VisualElement.IsVisibleProperty, nameof(ListItemViewModel.IsVisible));
                button.SetBinding(VisualElement.OpacityProperty, nameof(ListItemViewModel.Opacity));
                button.SetBinding(VisualElement.StyleProperty, nameof(ListItemViewModel.Style));
                // The button's caption comes from Header.
                button.SetBinding(Button.TextProperty, nameof(ListItemViewModel.Header));
                return button;
            });
        }

        private static DataTemplate CreatePlusCardItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var card = new PlusCard();
                // Only Header is bound, so other card properties keep their defaults.
                card.SetBinding(PlusCard.HeaderProperty, nameof(ListItemViewModel.Header));
                return card;
            });
        }

        /// <summary>
        /// A new template is built on each call, and the view is returned as object, so callers
        /// must cast it.
        /// </summary>
        private static object LoadButtonTemplate() => CreateButtonItemTemplate().CreateContent();

        private static object LoadPlusCardTemplate() => CreatePlusCardItemTemplate().CreateContent();
    }
}
