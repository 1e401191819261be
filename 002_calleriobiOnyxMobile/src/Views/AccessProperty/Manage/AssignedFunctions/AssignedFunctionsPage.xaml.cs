using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Manage.AssignedFunctions
{
    /// <summary>
    /// Page for display and configuration with assigned functions.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignedFunctionsPage
    {
        public AssignedFunctionsPage()
        {
            // Loads the compiled XAML; commands and visibility all come from bindings to
            // AssignedFunctionsPageViewModel.
            InitializeComponent();
        }
    }
}
