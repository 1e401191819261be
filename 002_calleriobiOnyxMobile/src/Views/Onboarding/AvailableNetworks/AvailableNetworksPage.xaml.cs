using callerio.biOnyx.Mobile.Common.Pages;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.AvailableNetworks
{
    /// <summary>
    /// The page showing which wireless networks are around and can be connected to by the user
    /// </summary>
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AvailableNetworksPage : ListPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AvailableNetworksPage"/> class
        /// </summary>
        public AvailableNetworksPage()
        {
            // Builds the header, list layout and item template from the XAML. No BindingContext is
            // set here, so bindings stay empty until one is assigned.
            InitializeComponent();
        }
    }
}
