/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time and skipped by
 * coverage tools.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Settings.Support
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AcceptSupportPage
    {
        public AcceptSupportPage()
        {
            // Builds the controls declared in the paired XAML; without this call the page shows
            // nothing.
            InitializeComponent();
        }
    }
}
