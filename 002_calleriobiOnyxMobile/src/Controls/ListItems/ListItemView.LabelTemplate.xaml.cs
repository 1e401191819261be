/*
 * Builds a Label whose layout, state, style and text are bound by property name to
 * ListItemViewModel members, so the label takes every value from whatever binding context it ends
 * up with.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    public partial class ListItemView : ContentView
    {
        /// <summary>
        /// The bindings name no source, so they resolve against the label's BindingContext, which
        /// Xamarin.Forms inherits from the parent view unless set directly.
        /// </summary>
        private object LoadLabelTemplate()
        {
            Label label = new Label();

            label.SetBinding(View.MarginProperty, nameof(ListItemViewModel.Margin));
            label.SetBinding(Label.PaddingProperty, nameof(ListItemViewModel.Padding));
            label.SetBinding(View.HorizontalOptionsProperty, nameof(ListItemViewModel.HorizontalOptions));
            label.SetBinding(VisualElement.IsEnabledProperty, nameof(ListItemViewModel.IsEnabled));
            label.SetBinding(VisualElement.IsVisibleProperty, nameof(ListItemViewModel.IsVisible));
            label.SetBinding(VisualElement.OpacityProperty, nameof(ListItemViewModel.Opacity));
            label.SetBinding(VisualElement.StyleProperty, nameof(ListItemViewModel.Style));
            // The label's text comes from the view model's Header.
            label.SetBinding(Label.TextProperty, nameof(ListItemViewModel.Header));
            label.SetBinding(View.VerticalOptionsProperty, nameof(ListItemViewModel.VerticalOptions));

            return label;
        }
    }
}
