/*
 * A stack layout built from compiled XAML that exposes one bindable boolean, false by default,
 * which its markup or a hosting page can bind to.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoCloudConnectedComponent : StackLayout
    {
        /// <summary>
        /// One-way mode means a bound source value flows into this control, but setting it here is
        /// never pushed back to the source.
        /// </summary>
        public static readonly BindableProperty HasNoInternetButRequiredProperty = BindableProperty.Create(nameof(HasNoInternetButRequired), typeof(bool), typeof(NoCloudConnectedComponent), false, BindingMode.OneWay);
        public bool HasNoInternetButRequired
        {
            get { return (bool)GetValue(HasNoInternetButRequiredProperty); }
            set { SetValue(HasNoInternetButRequiredProperty, value); }
        }

        public NoCloudConnectedComponent()
        {
            // Builds the child elements from the compiled XAML, so they exist only after this
            // call.
            InitializeComponent();
        }
    }
}
