/*
 * Builds a horizontal row of a 40 by 40 icon and a name Entry. Each child is bound to the card's
 * own properties rather than to the binding context. A tap on the icon runs SelectIconCommand, and
 * the Entry text flows both ways through Text to whatever the card is bound to.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Cards
{
    /// <summary>
    /// A card for naming a custom access point: an icon that opens the icon choice, and a name
    /// field.
    /// </summary>
    public class CustomAccessPointCard : ContentCard
    {
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(CustomAccessPointCard));

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(CustomAccessPointCard));

        /// <summary>
        /// TwoWay by default, so a plain binding on Text receives what the user types without any
        /// Mode setting.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(CustomAccessPointCard), default(string), defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty SelectIconCommandProperty =
            BindableProperty.Create(nameof(SelectIconCommand), typeof(ICommand), typeof(CustomAccessPointCard));

        public CustomAccessPointCard()
        {
            var icon = new Image { HeightRequest = 40, WidthRequest = 40, VerticalOptions = LayoutOptions.Center };
            // source: this makes the binding read the card's property, not the inherited
            // BindingContext.
            icon.SetBinding(Image.SourceProperty, new Binding(nameof(this.ImageSource), source: this));
            var tap = new TapGestureRecognizer();
            // No CommandParameter is bound, so SelectIconCommand is run with null.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(this.SelectIconCommand), source: this));
            icon.GestureRecognizers.Add(tap);
            var name = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand };
            // Together with TextProperty's TwoWay default, this links the Entry, the card's Text
            // and the outer binding in both directions.
            name.SetBinding(Entry.TextProperty, new Binding(nameof(this.Text), BindingMode.TwoWay, source: this));
            name.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(this.Placeholder), source: this));
            // Horizontal row: the fixed-size icon comes first and the Entry fills the remaining
            // width.
            this.Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { icon, name } };
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)this.GetValue(ImageSourceProperty);
            set => this.SetValue(ImageSourceProperty, value);
        }

        public string Placeholder
        {
            get => (string)this.GetValue(PlaceholderProperty);
            set => this.SetValue(PlaceholderProperty, value);
        }

        public string Text
        {
            get => (string)this.GetValue(TextProperty);
            set => this.SetValue(TextProperty, value);
        }

        public ICommand SelectIconCommand
        {
            get => (ICommand)this.GetValue(SelectIconCommandProperty);
            set => this.SetValue(SelectIconCommandProperty, value);
        }
    }
}
