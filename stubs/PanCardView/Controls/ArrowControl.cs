// Stands in for PanCardView's arrow controls: tapping one moves the card view that holds it.
using Xamarin.Forms;

namespace PanCardView.Controls
{
    /// <summary>An arrow image over a card view; a tap moves the selection one card back or on.</summary>
    public abstract class ArrowControl : ContentView
    {
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(
            nameof(ImageSource), typeof(ImageSource), typeof(ArrowControl), null,
            propertyChanged: (b, o, n) => ((ArrowControl)b).image.Source = (ImageSource)n);

        private readonly Image image = new Image();

        protected ArrowControl(int step)
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => (this.Parent?.Parent as CardsView)?.Move(step);
            this.GestureRecognizers.Add(tap);
            this.Content = this.image;
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)this.GetValue(ImageSourceProperty);
            set => this.SetValue(ImageSourceProperty, value);
        }
    }

    /// <summary>The arrow that moves to the previous card.</summary>
    public class LeftArrowControl : ArrowControl
    {
        public LeftArrowControl()
            : base(-1)
        {
            this.HorizontalOptions = LayoutOptions.Start;
        }
    }

    /// <summary>The arrow that moves to the next card.</summary>
    public class RightArrowControl : ArrowControl
    {
        public RightArrowControl()
            : base(1)
        {
            this.HorizontalOptions = LayoutOptions.End;
        }
    }
}
