/*
 * Code-behind for a page built from compiled XAML on the shared titlebar page base, excluded from
 * coverage.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Function.AssignFunction.AssignFunctionFailed
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class AssignFunctionFailedPage : Common.Pages.TitlebarPage
    {
        public AssignFunctionFailedPage()
        {
            // Builds the controls declared in the XAML; without this call the page shows none of
            // them.
            InitializeComponent();
        }
    }
}
