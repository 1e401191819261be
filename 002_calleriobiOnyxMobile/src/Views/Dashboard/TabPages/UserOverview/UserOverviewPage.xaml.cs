/*
 * Code-behind for a Xamarin.Forms page built on BasePage, whose layout comes from XAML compiled at
 * build time; this part only sets that layout up.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Shared.Models;
using Prism.Navigation;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.UserOverview
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserOverviewPage : BasePage
    {
        public UserOverviewPage()
        {
            // Builds the controls declared in the XAML, so named elements from the markup are null
            // until this call has run.
            InitializeComponent();
        }
    }
}
