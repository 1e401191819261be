using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using callerio.biOnyx.Mobile.Common.Pages;

namespace callerio.biOnyx.Mobile.Views.Users.NewPerson.Add
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddNewPersonPage : WizardStepPage
    {
        public AddNewPersonPage()
        {
            // Builds the controls declared in this page's XAML, compiled at build time.
            InitializeComponent();
        }
    }
}
