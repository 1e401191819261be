/*
 * Lays out a 24 by 24 back icon and a title label in a horizontal row. Tapping the icon runs
 * BackCommand through a tap gesture recognizer whose command is bound to the view, so the icon
 * needs no click handler. The label shows Title only while ShowTitle is true. All bindings use the
 * view as source, so they stay on these properties whatever BindingContext the page gives.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Views
{
    /// <summary>
    /// A slim title bar with a back button that runs BackCommand; with ShowTitle it also shows the
    /// page title.
    /// </summary>
    public class TitlebarView : ContentView
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(TitlebarView));

        /// <summary>
        /// Defaults to false, so the bar shows only the back icon until ShowTitle is set.
        /// </summary>
        public static readonly BindableProperty ShowTitleProperty =
            BindableProperty.Create(nameof(ShowTitle), typeof(bool), typeof(TitlebarView), false);

        public static readonly BindableProperty BackButtonSourceProperty =
            BindableProperty.Create(nameof(BackButtonSource), typeof(ImageSource), typeof(TitlebarView));

        public static readonly BindableProperty BackCommandProperty =
            BindableProperty.Create(nameof(BackCommand), typeof(ICommand), typeof(TitlebarView));

        public TitlebarView()
        {
            // The fixed size keeps the tap target the same even before BackButtonSource has loaded
            // or while it is null.
            var backIcon = new Image { HeightRequest = 24, WidthRequest = 24, VerticalOptions = LayoutOptions.Center };
            backIcon.SetBinding(Image.SourceProperty, new Binding(nameof(this.BackButtonSource), source: this));
            var tap = new TapGestureRecognizer();
            // With BackCommand null the tap does nothing.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(this.BackCommand), source: this));
            backIcon.GestureRecognizers.Add(tap);
            var title = new Label { VerticalOptions = LayoutOptions.Center };
            title.SetBinding(Label.TextProperty, new Binding(nameof(this.Title), source: this));
            // The title is hidden and not just emptied, so while ShowTitle is false it takes no
            // room in the row.
            title.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(this.ShowTitle), source: this));
            this.Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { backIcon, title } };
        }

        public string Title
        {
            get => (string)this.GetValue(TitleProperty);
            set => this.SetValue(TitleProperty, value);
        }

        public bool ShowTitle
        {
            get => (bool)this.GetValue(ShowTitleProperty);
            set => this.SetValue(ShowTitleProperty, value);
        }

        public ImageSource BackButtonSource
        {
            get => (ImageSource)this.GetValue(BackButtonSourceProperty);
            set => this.SetValue(BackButtonSourceProperty, value);
        }

        public ICommand BackCommand
        {
            get => (ICommand)this.GetValue(BackCommandProperty);
            set => this.SetValue(BackCommandProperty, value);
        }
    }
}
