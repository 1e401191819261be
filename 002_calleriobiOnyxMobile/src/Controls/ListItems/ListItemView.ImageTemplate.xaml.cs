/*
 * Builds an Image whose margin, size, enabled state, visibility, opacity, source and style bind by
 * property name to ListItemViewModel members. It then creates one instance through a DataTemplate.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    public partial class ListItemView : ContentView
    {
        private static DataTemplate CreateIconTemplate()
        {
            // The lambda runs on each CreateContent call, so every call yields a new Image.
            return new DataTemplate(() =>
            {
                var image = new Image();
                // nameof gives only the path string, resolved against whatever BindingContext the
                // image later gets.
                image.SetBinding(View.MarginProperty, nameof(ListItemViewModel.Margin));
                image.SetBinding(VisualElement.HeightRequestProperty, nameof(ListItemViewModel.HeightRequest));
                image.SetBinding(VisualElement.IsEnabledProperty, nameof(ListItemViewModel.IsEnabled));
                image.SetBinding(VisualElement.IsVisibleProperty, nameof(ListItemViewModel.IsVisible));
                image.SetBinding(VisualElement.OpacityProperty, nameof(ListItemViewModel.Opacity));
                image.SetBinding(Image.SourceProperty, nameof(ListItemViewModel.ImageSource));
                image.SetBinding(VisualElement.StyleProperty, nameof(ListItemViewModel.Style));
                image.SetBinding(VisualElement.WidthRequestProperty, nameof(ListItemViewModel.WidthRequest));
                return image;
            });
        }

        /// <summary>
        /// Typed object because CreateContent returns object; callers must cast.
        /// </summary>
        private static object LoadImageTemplate() => CreateIconTemplate().CreateContent();
    }
}
