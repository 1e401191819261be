/*
 * Builds a tappable card that shows an image beside a header and sub text, with every shown
 * property bound by name to a ListItemViewModel. The factory returns a DataTemplate, so each list
 * item gets its own card and content, and the loader makes one instance straight from a fresh
 * template.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Components;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    public partial class ListItemView : ContentView
    {
        internal static DataTemplate CreateImageTextTwoLinesTemplate()
        {
            return new DataTemplate(() =>
            {
                var card = new ClickCard();
                // Gives each card its own name scope, so names registered inside one item stay
                // apart from the other cards this template builds.
                NameScope.SetNameScope(card, new NameScope());

                // These paths name no source, so they resolve against whatever BindingContext the
                // card later receives.
                card.SetBinding(View.MarginProperty, nameof(ListItemViewModel.Margin));
                card.SetBinding(Xamarin.Forms.Layout.PaddingProperty, nameof(ListItemViewModel.Padding));
                card.SetBinding(ClickCard.CommandProperty, nameof(ListItemViewModel.Command));
                card.SetBinding(ClickCard.CommandParameterProperty, nameof(ListItemViewModel.CommandParameter));
                card.SetBinding(VisualElement.IsEnabledProperty, nameof(ListItemViewModel.IsEnabled));
                card.SetBinding(VisualElement.IsVisibleProperty, nameof(ListItemViewModel.IsVisible));

                var content = new ImageTextCardTwoLinesContent();
                content.SetBinding(ImageTextCardTwoLinesContent.HeaderProperty, nameof(ListItemViewModel.Header));
                content.SetBinding(ImageTextCardTwoLinesContent.ImageShapeProperty, nameof(ListItemViewModel.ImageShape));
                content.SetBinding(ImageTextCardTwoLinesContent.ImageSourceProperty, nameof(ListItemViewModel.ImageSource));
                content.SetBinding(ImageTextCardTwoLinesContent.MaxLinesProperty, nameof(ListItemViewModel.MaxLines));
                content.SetBinding(ImageTextCardTwoLinesContent.SubTextProperty, nameof(ListItemViewModel.SubText));

                card.SetValue(ContentView.ContentProperty, content);
                return card;
            });
        }

        /// <summary>
        /// Builds a new template on each call and creates one card from it.
        /// </summary>
        private static object LoadImageTextTwoLinesTemplate() => CreateImageTextTwoLinesTemplate().CreateContent();
    }
}
