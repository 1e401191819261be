/*
 * Builds the template for the add tile in the function configuration collection: a 135 by 135
 * AddCard whose command comes from this component and whose parameter is the tile's own binding
 * context.
 */
using System.Collections.Generic;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Converters;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Functions
{
    public partial class FunctionConfigurationCollectionComponent
    {
        private DataTemplate CreateAddFunctionTemplate()
        {
            return new DataTemplate(() =>
            {
                // The resource lookup runs each time the template is instantiated, so a missing
                // SurfaceDarkColor throws KeyNotFoundException then, not when the template is
                // created.
                var addCard = new AddCard
                {
                    Margin = new Thickness(12d, 8d),
                    CardColor = Application.Current.Resources.TryGetValue("SurfaceDarkColor", out var color) ? (Color)color : throw new KeyNotFoundException("SurfaceDarkColor")
                };

                addCard.SetBinding(AddCard.CommandProperty, new Binding("AddFunctionCommand", source: this));
                addCard.SetBinding(AddCard.CommandParameterProperty, new Binding("."));
                // With automatic opacity handling off, the IsEnabled binding below sets the card's
                // opacity, with false mapping to 0.5.
                addCard.SetValue(AddCard.DisableAutoOpacityHandlingOnCommandExecutionProperty, true);
                addCard.SetValue(VisualElement.HeightRequestProperty, 135d);

                var opacityConverter = new BooleanToConstantConverter
                {
                    False = 0.5,
                    True = "1.0"
                };
                addCard.SetBinding(VisualElement.OpacityProperty, new Binding("IsEnabled", converter: opacityConverter));
                addCard.SetValue(VisualElement.WidthRequestProperty, 135d);

                return addCard;
            });
        }
    }
}
