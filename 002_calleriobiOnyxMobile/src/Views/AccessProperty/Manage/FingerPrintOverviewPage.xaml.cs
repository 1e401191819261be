/*
 * Code-behind for a page whose XAML is compiled at build time and only loaded here.
 */
using callerio.biOnyx.Mobile.XamlExtensions;

using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Manage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FingerPrintOverviewPage
    {
        public FingerPrintOverviewPage()
        {
            // Builds the controls declared in the XAML, so it must run before any named element is
            // used.
            InitializeComponent();
        }
    }
}
