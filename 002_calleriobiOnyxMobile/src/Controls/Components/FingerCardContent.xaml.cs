/*
 * A reusable Xamarin.Forms card view that exposes a finger image and a name as bindable
 * properties, so page XAML or data bindings can fill the card's compiled layout.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FingerCardContent : ContentView
    {
        /// <summary>
        /// Both properties default to null, so the card starts empty until a value or binding is
        /// set.
        /// </summary>
        public static readonly BindableProperty FingerImageProperty =
            BindableProperty.Create(nameof(FingerImage), typeof(ImageSource), typeof(FingerCardContent), null);

        public static readonly BindableProperty FingerNameProperty =
            BindableProperty.Create(nameof(FingerName), typeof(string), typeof(FingerCardContent), null);

        /// <summary>
        /// The converter lets a XAML attribute string become an ImageSource.
        /// </summary>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource FingerImage
        {
            get => (ImageSource)GetValue(FingerImageProperty);
            set => SetValue(FingerImageProperty, value);
        }

        public string FingerName
        {
            get => (string)GetValue(FingerNameProperty);
            set => SetValue(FingerNameProperty, value);
        }

        public FingerCardContent()
        {
            // This loads the compiled XAML layout, which the named child elements need before they
            // can be used.
            InitializeComponent();
        }
    }
}
