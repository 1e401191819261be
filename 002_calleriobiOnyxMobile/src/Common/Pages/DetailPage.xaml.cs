/*
 * Lets XAML or bindings give this page a footer view and a requested footer height, both stored as
 * bindable properties.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Common.Pages
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailPage : BaseEnhancedPage
    {
        /// <summary>
        /// Defaults to null, so no footer is set until one is assigned or bound.
        /// </summary>
        public static readonly BindableProperty FooterProperty =
            BindableProperty.Create(
                nameof(Footer),
                typeof(View),
                typeof(TitlebarPage),
                default(View),
                BindingMode.OneWay);

        public View Footer
        {
            get => (View)GetValue(FooterProperty);
            set => SetValue(FooterProperty, value);
        }

        /// <summary>
        /// The default of -1 follows the Xamarin.Forms convention that a negative height request
        /// means no explicit height, so layout decides.
        /// </summary>
        public static readonly BindableProperty FooterHeightRequestProperty =
            BindableProperty.Create(
                nameof(FooterHeightRequest),
                typeof(double),
                typeof(TitlebarPage),
                -1d,
                BindingMode.OneWay);

        public double FooterHeightRequest
        {
            get => (double)GetValue(FooterHeightRequestProperty);
            set => SetValue(FooterHeightRequestProperty, value);
        }

        public DetailPage()
        {
            // Loads the compiled XAML before any named elements are used.
            InitializeComponent();
        }
    }
}
