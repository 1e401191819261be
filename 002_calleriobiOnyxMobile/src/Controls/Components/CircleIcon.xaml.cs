/*
 * A content view whose layout is defined in compiled XAML, with a bindable circle color that
 * markup can set or bind.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CircleIcon : ContentView
    {
        /// <summary>
        /// Registered under the name "CircleColor" so XAML bindings find it.
        /// </summary>
        public static readonly BindableProperty CircleColorProperty =
            BindableProperty.Create("CircleColor", typeof(Color), typeof(CircleIcon));

        public Color CircleColor
        {
            get => (Color)GetValue(CircleColorProperty);
            set => SetValue(CircleColorProperty, value);
        }

        public CircleIcon()
        {
            // Loads the XAML layout.
            InitializeComponent();
        }
    }
}
