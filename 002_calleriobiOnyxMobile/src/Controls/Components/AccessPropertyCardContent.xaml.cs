/*
 * A Xamarin.Forms card view that exposes an image, a name and a count as bindable properties for
 * its XAML layout, with each CLR property reading and writing its bindable property through
 * GetValue and SetValue. Reading the count through its CLR property replaces a stored "0" with
 * localized "none" text.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Components
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccessPropertyCardContent : ContentView
    {
        /// <summary>
        /// Each property defaults to null and binds TwoWay unless a binding says otherwise, so
        /// bound sources can be written back from the view.
        /// </summary>
        public static readonly BindableProperty AccessPropertyImageProperty =
            BindableProperty.Create(
                nameof(AccessPropertyImage),
                typeof(ImageSource),
                typeof(AccessPropertyCardContent),
                null,
                BindingMode.TwoWay);
     
        public static readonly BindableProperty AccessPropertyNameProperty =
            BindableProperty.Create(
                nameof(AccessPropertyName),
                typeof(string),
                typeof(AccessPropertyCardContent),
                null,
                BindingMode.TwoWay);
     
        public static readonly BindableProperty AccessPropertyCountProperty =
            BindableProperty.Create(
                nameof(AccessPropertyCount),
                typeof(string),
                typeof(AccessPropertyCardContent),
                null,
                BindingMode.TwoWay);
     
        /// <summary>
        /// The converter lets XAML set the image as a plain string instead of an ImageSource
        /// object.
        /// </summary>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource AccessPropertyImage
        {
            get => (ImageSource)GetValue(AccessPropertyImageProperty);
            set => SetValue(AccessPropertyImageProperty, value);
        }
     
        public string AccessPropertyName
        {
            get => (string)GetValue(AccessPropertyNameProperty);
            set => SetValue(AccessPropertyNameProperty, value);
        }
        
        public string AccessPropertyCount
        {
            get
            {
                // A stored "0" returns Translations.None, while "3" returns "3" and null returns
                // null; code reading AccessPropertyCountProperty through GetValue still sees the
                // raw "0".
                if ((string)GetValue(AccessPropertyCountProperty) == "0")
                {
                    return Core.Localization.Translations.None;
                }

                return (string)GetValue(AccessPropertyCountProperty);
            }
            set => SetValue(AccessPropertyCountProperty, value);
        }

        public AccessPropertyCardContent()
        {
            // Loads the compiled XAML layout, so the view's child elements exist only after this
            // call.
            InitializeComponent();    
        }
    }
}
