/*
 * Shows the card's Text in a single vertically centred label that forms the whole content.
 */
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Cards
{
    /// <summary>
    /// A card showing a warning text.
    /// </summary>
    public class WarningCard : ContentCard
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(WarningCard));

        public WarningCard()
        {
            var text = new Label { VerticalOptions = LayoutOptions.Center };
            // The label reads the card's Text property, not the BindingContext, so callers bind or
            // set Text on the card.
            text.SetBinding(Label.TextProperty, new Binding(nameof(this.Text), source: this));
            this.Content = text;
        }

        public string Text
        {
            get => (string)this.GetValue(TextProperty);
            set => this.SetValue(TextProperty, value);
        }
    }
}
