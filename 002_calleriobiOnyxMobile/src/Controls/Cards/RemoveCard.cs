/*
 * Wraps the card's content in a ControlTemplate that lays a cross image over it. The cross carries
 * its own tap recognizer, bound to ImageCommand and ImageCommandParameter. These are kept apart
 * from the Command and CommandParameter that ClickCard runs for a tap on the card.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Cards
{
    /// <summary>
    /// A click card with a cross icon; tapping the cross runs ImageCommand, e.g. to remove the
    /// entry.
    /// </summary>
    public class RemoveCard : ClickCard
    {
        public static readonly BindableProperty ImageCommandProperty =
            BindableProperty.Create(nameof(ImageCommand), typeof(ICommand), typeof(RemoveCard));

        public static readonly BindableProperty ImageCommandParameterProperty =
            BindableProperty.Create(nameof(ImageCommandParameter), typeof(object), typeof(RemoveCard));

        public static readonly BindableProperty CrossIconSourceProperty =
            BindableProperty.Create(nameof(CrossIconSource), typeof(ImageSource), typeof(RemoveCard));

        public RemoveCard()
        {
            // The cross sits on top of the card's content, at its right edge.
            this.ControlTemplate = new ControlTemplate(() =>
            {
                // Fixed 24 by 24 image placed at the end edge and vertically centred in the card.
                var cross = new Image { HeightRequest = 24, WidthRequest = 24, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
                cross.SetBinding(Image.SourceProperty, new Binding(nameof(this.CrossIconSource), source: this));
                var tap = new TapGestureRecognizer();
                // Both bindings use the card as their source, so ImageCommand and its parameter
                // are set on the card, not on the cross.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(this.ImageCommand), source: this));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(nameof(this.ImageCommandParameter), source: this));
                cross.GestureRecognizers.Add(tap);
                // ContentPresenter shows the card's Content; both children share the single Grid
                // cell, and the cross, added later, is drawn above it.
                return new Grid { Children = { new ContentPresenter(), cross } };
            });
        }

        public ICommand ImageCommand
        {
            get => (ICommand)this.GetValue(ImageCommandProperty);
            set => this.SetValue(ImageCommandProperty, value);
        }

        public object ImageCommandParameter
        {
            get => this.GetValue(ImageCommandParameterProperty);
            set => this.SetValue(ImageCommandParameterProperty, value);
        }

        public ImageSource CrossIconSource
        {
            get => (ImageSource)this.GetValue(CrossIconSourceProperty);
            set => this.SetValue(CrossIconSourceProperty, value);
        }
    }
}
