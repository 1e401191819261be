/*
 * Builds the wizard step page's XAML content, then attaches an item template to the role-types
 * layout.
 */
#nullable disable

using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Users.NewPerson.Add
{
    public partial class AddNewPersonPage : 
#nullable enable
    WizardStepPage
    {
        public AddNewPersonPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, which creates RoleTypesLayout before the template is
            // set on it.
            BindableLayout.SetItemTemplate(RoleTypesLayout, CreateRoleTypeTemplate());
        }
    }
}
