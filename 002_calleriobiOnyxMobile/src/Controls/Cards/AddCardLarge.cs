/*
 * Stacks a fixed 48 by 48 image, a bold header and a plain sub text from top to bottom as the card
 * content, each bound to the matching card property with the card itself as source, so the values
 * can be set from XAML independently of the binding context.
 */
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Cards
{
    /// <summary>
    /// A large click card for adding an entry, with an image, a header and a sub text.
    /// </summary>
    public class AddCardLarge : ClickCard
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(string), typeof(AddCardLarge));

        public static readonly BindableProperty SubTextProperty =
            BindableProperty.Create(nameof(SubText), typeof(string), typeof(AddCardLarge));

        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(AddCardLarge));

        public AddCardLarge()
        {
            // The image size is fixed here and not exposed as a property, so every large add card
            // shows the same 48-unit image.
            var image = new Image { HeightRequest = 48, WidthRequest = 48 };
            image.SetBinding(Image.SourceProperty, new Binding(nameof(this.ImageSource), source: this));
            var header = new Label { FontAttributes = FontAttributes.Bold };
            header.SetBinding(Label.TextProperty, new Binding(nameof(this.Header), source: this));
            var subText = new Label();
            subText.SetBinding(Label.TextProperty, new Binding(nameof(this.SubText), source: this));
            // The order of Children is the top-to-bottom order on the card.
            this.Content = new StackLayout { Children = { image, header, subText } };
        }

        public string Header
        {
            get => (string)this.GetValue(HeaderProperty);
            set => this.SetValue(HeaderProperty, value);
        }

        public string SubText
        {
            get => (string)this.GetValue(SubTextProperty);
            set => this.SetValue(SubTextProperty, value);
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)this.GetValue(ImageSourceProperty);
            set => this.SetValue(ImageSourceProperty, value);
        }
    }
}
