using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using callerio.biOnyx.Mobile.Common.Pages;

namespace callerio.biOnyx.Mobile.Views.Users.NewPerson.Add
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddNewPersonPage : WizardStepPage
    {
    }
}
