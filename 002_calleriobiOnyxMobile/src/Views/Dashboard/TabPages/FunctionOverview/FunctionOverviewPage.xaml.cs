using callerio.biOnyx.Mobile.Common.Pages;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;


namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.FunctionOverview
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FunctionOverviewPage : Common.Pages.BasePage
    {
    }
}
