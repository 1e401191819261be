/*
 * Builds the item views used by this list partial class. Three factories each return a
 * DataTemplate that creates a card, an Alexa component or a material text field, with its
 * properties bound by name to ListItemViewModel members. Three Load methods then create one view
 * from a fresh template. Binding paths resolve against whatever BindingContext the created view
 * later receives, since the templates set none.
 */
using Xamarin.Forms;
using XF.Material.Forms.UI;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Customs;
using callerio.biOnyx.Mobile.Views.Device.Details;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    public partial class ListItemView : ContentView
    {
        /// <summary>
        /// The card's select-icon command is bound to the view model's Command, so tapping the icon
        /// runs that command.
        /// </summary>
        private static DataTemplate CreateAccessPointCardTemplate()
        {
            return new DataTemplate(() =>
            {
                var card = new CustomAccessPointCard();
                card.SetBinding(CustomAccessPointCard.ImageSourceProperty, nameof(ListItemViewModel.ImageSource));
                card.SetBinding(CustomAccessPointCard.PlaceholderProperty, nameof(ListItemViewModel.Placeholder));
                card.SetBinding(CustomAccessPointCard.SelectIconCommandProperty, nameof(ListItemViewModel.Command));
                // Header is bound two-way, so a name typed on the card reaches the view model.
                card.SetBinding(CustomAccessPointCard.TextProperty, nameof(ListItemViewModel.Header), BindingMode.TwoWay);
                return card;
            });
        }

        private static DataTemplate CreateAlexaComponentTemplate()
        {
            return new DataTemplate(() =>
            {
                var component = new AlexaComponent();
                // The component gets the whole AlexaComponent object as its ViewModel, not
                // individual fields.
                component.SetBinding(AlexaComponent.ViewModelProperty, nameof(ListItemViewModel.AlexaComponent));
                return component;
            });
        }

        private static DataTemplate CreateTextFieldTemplate()
        {
            return new DataTemplate(() =>
            {
                var textField = new CustomMaterialTextField();
                textField.SetBinding(MaterialTextField.InputTypeProperty, nameof(ListItemViewModel.InputType));
                textField.SetBinding(MaterialTextField.PlaceholderProperty, nameof(ListItemViewModel.Placeholder));
                // Style is bound, so the view model decides the text field's style.
                textField.SetBinding(VisualElement.StyleProperty, nameof(ListItemViewModel.Style));
                // Two-way binding pushes the text the user types back into Header.
                textField.SetBinding(MaterialTextField.TextProperty, nameof(ListItemViewModel.Header), BindingMode.TwoWay);
                return textField;
            });
        }

        /// <summary>
        /// Each Load call builds a new template and a new view, and nothing is cached, so every
        /// call returns a separate control.
        /// </summary>
        private static object LoadCustomAccessPointCardTemplate() => CreateAccessPointCardTemplate().CreateContent();

        private static object LoadAlexaComponentTemplate() => CreateAlexaComponentTemplate().CreateContent();

        private static object LoadCustomMaterialTextFieldTemplate() => CreateTextFieldTemplate().CreateContent();
    }
}
