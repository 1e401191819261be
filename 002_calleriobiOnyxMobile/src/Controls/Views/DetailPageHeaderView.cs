/*
 * Lays out a detail page's header as a centred column of a 64 by 64 image, a bold title and a sub
 * title. The constructor binds each child to a property of this view as the binding source, so a
 * page fills the header by setting or binding ImageSource, TitleText and SubTitleText.
 */
using callerio.biOnyx.Mobile.Controls.Cards;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Views
{
    /// <summary>
    /// The header of a detail page: an image, a title and a sub title.
    /// </summary>
    public class DetailPageHeaderView : ContentView
    {
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(DetailPageHeaderView));

        /// <summary>
        /// Defaults to ImageShape.Unmodified, which is the value a header gets when a page never
        /// sets ImageShape.
        /// </summary>
        public static readonly BindableProperty ImageShapeProperty =
            BindableProperty.Create(nameof(ImageShape), typeof(ImageShape), typeof(DetailPageHeaderView), ImageShape.Unmodified);

        public static readonly BindableProperty TitleTextProperty =
            BindableProperty.Create(nameof(TitleText), typeof(string), typeof(DetailPageHeaderView));

        public static readonly BindableProperty SubTitleTextProperty =
            BindableProperty.Create(nameof(SubTitleText), typeof(string), typeof(DetailPageHeaderView));

        public static readonly BindableProperty IsTorredexProperty =
            BindableProperty.Create(nameof(IsTorredex), typeof(bool), typeof(DetailPageHeaderView), false);

        /// <summary>
        /// The bindings name this view as their source, so they read the header's own properties
        /// rather than the BindingContext that a page passes in from outside.
        /// </summary>
        public DetailPageHeaderView()
        {
            // The image is fixed at 64 by 64 and centred horizontally.
            var image = new Image { HeightRequest = 64, WidthRequest = 64, HorizontalOptions = LayoutOptions.Center };
            image.SetBinding(Image.SourceProperty, new Binding(nameof(this.ImageSource), source: this));
            // Both labels centre their text, matching the centred image, so the whole header reads
            // as one centred column.
            var title = new Label { HorizontalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
            title.SetBinding(Label.TextProperty, new Binding(nameof(this.TitleText), source: this));
            var subTitle = new Label { HorizontalTextAlignment = TextAlignment.Center };
            subTitle.SetBinding(Label.TextProperty, new Binding(nameof(this.SubTitleText), source: this));
            this.Content = new StackLayout { Children = { image, title, subTitle } };
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)this.GetValue(ImageSourceProperty);
            set => this.SetValue(ImageSourceProperty, value);
        }

        public ImageShape ImageShape
        {
            get => (ImageShape)this.GetValue(ImageShapeProperty);
            set => this.SetValue(ImageShapeProperty, value);
        }

        public string TitleText
        {
            get => (string)this.GetValue(TitleTextProperty);
            set => this.SetValue(TitleTextProperty, value);
        }

        public string SubTitleText
        {
            get => (string)this.GetValue(SubTitleTextProperty);
            set => this.SetValue(SubTitleTextProperty, value);
        }

        public bool IsTorredex
        {
            get => (bool)this.GetValue(IsTorredexProperty);
            set => this.SetValue(IsTorredexProperty, value);
        }
    }
}
