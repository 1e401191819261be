using callerio.biOnyx.Mobile.Common.Pages;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.FunctionOverview
{
    public partial class FunctionOverviewPage : BasePage
    {
    }
}
