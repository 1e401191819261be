using callerio.biOnyx.Mobile.Common.Pages;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;


namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.FunctionOverview
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FunctionOverviewPage : Common.Pages.BasePage
    {
        public FunctionOverviewPage()
        {
            // Named XAML elements stay null until InitializeComponent builds the compiled layout.
            InitializeComponent();
        }
    }
}
