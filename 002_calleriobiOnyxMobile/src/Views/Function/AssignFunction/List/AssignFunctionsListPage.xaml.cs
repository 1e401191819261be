using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Function.AssignFunction.List
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignFunctionsListPage
        : TitlebarPage
    {
        public AssignFunctionsListPage()
            : base()
        {
            // Lists the functions of the access point; a tapped card toggles its selection and
            // Done hands the selected ones back.
            this.InitializeComponent();
        }
    }
}
