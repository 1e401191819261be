/*
 * Code-behind for a page whose XAML is compiled at build time and which inherits BasePage, adding
 * only construction.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Controls.FingerSelection;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Function.AssignFunction.InformationPage
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignFunctionInformationPage : BasePage
    {
        public AssignFunctionInformationPage()
        {
            // Builds the controls declared in the XAML; named elements are unset until this call.
            InitializeComponent();
        }
    }
}
