using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.XamlExtensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Users.NewPerson.Add
{
    public partial class AddNewPersonPage : WizardStepPage
    {
    }
}
