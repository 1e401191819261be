/*
 * Code-behind for a page derived from BasePage; its XAML is compiled at build time and it is
 * excluded from coverage.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Error.NoCloudConnection
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoCloudConnectionPage
        : BasePage
    {
        public NoCloudConnectionPage()
            : base()
        {
            // Builds the controls declared in the XAML; without this call the page would show none
            // of its markup.
            this.InitializeComponent();
        }
    }
}
