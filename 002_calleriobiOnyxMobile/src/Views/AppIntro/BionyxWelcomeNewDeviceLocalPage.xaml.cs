using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.AppIntro
{
    /// <summary>
    /// Page prompting the user to add a new device, reminding that the device has to be powered, with options to continue or learn more.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BionyxWelcomeNewDeviceLocalPage : TitlebarPage
    {
        /// <summary>
        /// Creates a new instance of <see cref="BionyxWelcomeNewDeviceLocalPage"/>.
        /// </summary>
        public BionyxWelcomeNewDeviceLocalPage() {
            // Builds the compiled XAML tree, whose bindings to IsBusy and both commands resolve
            // against a BindingContext expected to be BionyxWelcomeNewDeviceLocalPageViewModel.
            InitializeComponent();
        }
    }
}
