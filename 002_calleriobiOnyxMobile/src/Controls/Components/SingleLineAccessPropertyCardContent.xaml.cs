/*
 * A XAML view showing one access property as an image, a name and a count, each held in a bindable
 * property so a page can bind or set it; only the count is transformed on read.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Core.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Components
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleLineAccessPropertyCardContent : ContentView
    {
        #region Properties

        /// <summary>
        /// Created with no default value, so the image stays null until a page sets or binds it.
        /// </summary>
        public static readonly BindableProperty AccessPropertyImageProperty =
            BindableProperty.Create(nameof(AccessPropertyImage),
                                    typeof(ImageSource),
                                    typeof(SingleLineAccessPropertyCardContent));

        /// <summary>
        /// Lets XAML assign the image as a plain string, which the converter turns into an
        /// ImageSource.
        /// </summary>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource AccessPropertyImage
        {
            get => (ImageSource)GetValue(AccessPropertyImageProperty);
            set => SetValue(AccessPropertyImageProperty, value);
        }

        public static readonly BindableProperty AccessPropertyNameProperty =
            BindableProperty.Create(nameof(AccessPropertyName),
                                    typeof(string),
                                    typeof(SingleLineAccessPropertyCardContent));

        public string AccessPropertyName
        {
            get => (string)GetValue(AccessPropertyNameProperty);
            set => SetValue(AccessPropertyNameProperty, value);
        }

        public static readonly BindableProperty AccessPropertyCountProperty =
            BindableProperty.Create(nameof(AccessPropertyCount),
                                    typeof(string),
                                    typeof(SingleLineAccessPropertyCardContent));

        public string AccessPropertyCount
        {
            // Only the exact string "0" reads back as the localized None text; "3" returns "3",
            // and null or "00" return unchanged. Bindings that read the property directly get the
            // raw value.
            get => (string)GetValue(AccessPropertyCountProperty) == "0"
                       ? Translations.None
                       : (string)GetValue(AccessPropertyCountProperty);
            set => SetValue(AccessPropertyCountProperty, value);
        }

        #endregion

        #region Constructors

        public SingleLineAccessPropertyCardContent()
        {
            InitializeComponent();
        }

        #endregion
    }
}
