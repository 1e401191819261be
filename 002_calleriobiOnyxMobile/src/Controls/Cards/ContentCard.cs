/*
 * Sets up a flat Frame with 8-unit corners and copies CardColor into BackgroundColor.
 */
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Cards
{
    /// <summary>
    /// A rounded card holding one view. CardColor is its background colour.
    /// </summary>
    public class ContentCard : Frame
    {
        /// <summary>
        /// The callback fires only on a change, so while CardColor stays at its default the
        /// background keeps the Frame's own value.
        /// </summary>
        public static readonly BindableProperty CardColorProperty =
            BindableProperty.Create(nameof(CardColor), typeof(Color), typeof(ContentCard), Color.Default, propertyChanged: (bindable, oldValue, newValue) => ((ContentCard)bindable).BackgroundColor = (Color)newValue);

        public ContentCard()
        {
            this.HasShadow = false;
            this.CornerRadius = 8;
        }

        public Color CardColor
        {
            get => (Color)this.GetValue(CardColorProperty);
            set => this.SetValue(CardColorProperty, value);
        }
    }
}
