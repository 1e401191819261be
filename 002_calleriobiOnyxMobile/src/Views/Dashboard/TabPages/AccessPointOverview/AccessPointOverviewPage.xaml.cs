/*
 * Code-behind for a XAML page built on BasePage; its only behavior is building the controls
 * declared in its markup when the page is constructed.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.AccessPointOverview
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccessPointOverviewPage : BasePage
    {
        public AccessPointOverviewPage()
        {
            // Creates the controls declared in the markup; any named element is null until this
            // call has run.
            InitializeComponent();
        }
    }
}
