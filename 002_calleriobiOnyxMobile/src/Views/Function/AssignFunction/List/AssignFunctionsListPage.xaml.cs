using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Function.AssignFunction.List
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignFunctionsListPage
    {
        public AssignFunctionsListPage()
        {
            // Builds the compiled XAML tree, whose bindings are typed against
            // AssignFunctionsListPageViewModel.
            InitializeComponent();
        }
    }
}
