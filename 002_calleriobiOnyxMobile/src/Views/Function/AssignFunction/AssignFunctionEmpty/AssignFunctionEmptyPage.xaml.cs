/*
 * Code-behind for a page derived from TitlebarPage; it only loads its build-time-compiled XAML and
 * is excluded from coverage.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Function.AssignFunction.AssignFunctionEmpty
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignFunctionEmptyPage
        : TitlebarPage
    {
        public AssignFunctionEmptyPage()
            : base()
        {
            // Loads the XAML-declared controls once the base constructor has finished.
            this.InitializeComponent();
        }
    }
}
