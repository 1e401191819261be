/*
 * Fills the card with a centred "+" label whose box size and font size come from three bindable
 * properties on the card itself, bound with the card as source so they work from XAML or styles
 * whatever the binding context.
 */
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Cards
{
    /// <summary>
    /// A click card showing a plus sign, for adding an entry.
    /// </summary>
    public class AddCard : ClickCard
    {
        /// <summary>
        /// Height and width default to 40 each, giving a square box around the sign.
        /// </summary>
        public static readonly BindableProperty AddButtonHeightRequestProperty =
            BindableProperty.Create(nameof(AddButtonHeightRequest), typeof(double), typeof(AddCard), 40d);

        public static readonly BindableProperty AddButtonWidthRequestProperty =
            BindableProperty.Create(nameof(AddButtonWidthRequest), typeof(double), typeof(AddCard), 40d);

        /// <summary>
        /// Drives the font size of the plus label, 24 by default.
        /// </summary>
        public static readonly BindableProperty AddButtonImageSizeProperty =
            BindableProperty.Create(nameof(AddButtonImageSize), typeof(double), typeof(AddCard), 24d);

        public AddCard()
        {
            // Centring both the label in its slot and the text in its box keeps the sign in the
            // middle when the requested 40 by 40 box is larger than the glyph.
            var plus = new Label { Text = "+", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            plus.SetBinding(VisualElement.HeightRequestProperty, new Binding(nameof(this.AddButtonHeightRequest), source: this));
            plus.SetBinding(VisualElement.WidthRequestProperty, new Binding(nameof(this.AddButtonWidthRequest), source: this));
            plus.SetBinding(Label.FontSizeProperty, new Binding(nameof(this.AddButtonImageSize), source: this));
            this.Content = plus;
        }

        public double AddButtonHeightRequest
        {
            get => (double)this.GetValue(AddButtonHeightRequestProperty);
            set => this.SetValue(AddButtonHeightRequestProperty, value);
        }

        public double AddButtonWidthRequest
        {
            get => (double)this.GetValue(AddButtonWidthRequestProperty);
            set => this.SetValue(AddButtonWidthRequestProperty, value);
        }

        public double AddButtonImageSize
        {
            get => (double)this.GetValue(AddButtonImageSizeProperty);
            set => this.SetValue(AddButtonImageSizeProperty, value);
        }
    }
}
