/*
 * Code-behind for a XAML page compiled at build time and excluded from coverage; it only loads its
 * markup.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Settings.AboutUs
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutUsPage
    {
        public AboutUsPage()
        {
            // Builds the controls declared in the XAML, so named elements are set only after this
            // call.
            InitializeComponent();
        }
    }
}
