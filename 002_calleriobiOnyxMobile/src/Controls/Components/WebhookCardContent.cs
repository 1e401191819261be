/*
 * Lays out a webhook card as a vertical stack of the webhook's image, the function name in bold
 * and the location name. The constructor binds each child to a property of this view as the
 * binding source, so a page fills the card by setting or binding those three properties.
 */
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Components
{
    /// <summary>
    /// The content of a webhook card: the webhook's symbol, function name and location name.
    /// </summary>
    public class WebhookCardContent : ContentView
    {
        public static readonly BindableProperty WebhookCardImageProperty =
            BindableProperty.Create(nameof(WebhookCardImage), typeof(ImageSource), typeof(WebhookCardContent));

        public static readonly BindableProperty FunctionNameProperty =
            BindableProperty.Create(nameof(FunctionName), typeof(string), typeof(WebhookCardContent));

        public static readonly BindableProperty LocationNameProperty =
            BindableProperty.Create(nameof(LocationName), typeof(string), typeof(WebhookCardContent));

        /// <summary>
        /// The bindings name this view as their source instead of relying on BindingContext, so the
        /// card's properties can themselves be bound to a view model through the inherited context
        /// without clashing with the inner bindings.
        /// </summary>
        public WebhookCardContent()
        {
            var image = new Image { HeightRequest = 40, WidthRequest = 40, HorizontalOptions = LayoutOptions.Start };
            image.SetBinding(Image.SourceProperty, new Binding(nameof(this.WebhookCardImage), source: this));
            var function = new Label { FontAttributes = FontAttributes.Bold };
            function.SetBinding(Label.TextProperty, new Binding(nameof(this.FunctionName), source: this));
            var location = new Label();
            location.SetBinding(Label.TextProperty, new Binding(nameof(this.LocationName), source: this));
            // The image comes first and the texts follow beneath it in a vertical stack.
            this.Content = new StackLayout { Children = { image, function, location } };
        }

        public ImageSource WebhookCardImage
        {
            get => (ImageSource)this.GetValue(WebhookCardImageProperty);
            set => this.SetValue(WebhookCardImageProperty, value);
        }

        public string FunctionName
        {
            get => (string)this.GetValue(FunctionNameProperty);
            set => this.SetValue(FunctionNameProperty, value);
        }

        public string LocationName
        {
            get => (string)this.GetValue(LocationNameProperty);
            set => this.SetValue(LocationNameProperty, value);
        }
    }
}
