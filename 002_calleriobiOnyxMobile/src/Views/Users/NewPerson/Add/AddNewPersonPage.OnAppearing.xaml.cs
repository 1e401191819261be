/*
 * When the add-person page appears, ties the role type list to the two role selection flags so
 * that opacity and image follow the selection, with IsBusy held true throughout the setup.
 */
namespace callerio.biOnyx.Mobile.Views.Users.NewPerson.Add
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    public partial class AddNewPersonPage : WizardStepPage
    {
        protected override void OnAppearing()
        {
            IsBusy = true;

            (ViewModel.RoleTypeList, ViewModel.UnregisteredRoleTypeSelected).UpdateWhenChanged(
                (a) => a.OpacityValue = ViewModel.UnregisteredRoleTypeSelected ? 1 : .5,
                (a) => a);
            (ViewModel.RoleTypeList, ViewModel.RegisterRoleTypeSelected).UpdateWhenChanged(
                (a) => a.OpacityValue = ViewModel.RegisterRoleTypeSelected ? 1 : .5,
                (a) => a);
            (ViewModel.RoleTypeList, ViewModel.UnregisteredRoleTypeSelected).UpdateWhenChanged(
                (a) => a.Image = ViewModel.UnregisteredRoleTypeSelected ? a.FocusedImage : a.UnfocusedImage,
                (a) => a);
            (ViewModel.RoleTypeList, ViewModel.RegisterRoleTypeSelected).UpdateWhenChanged(
                (a) => a.Image = ViewModel.RegisterRoleTypeSelected ? a.FocusedImage : a.UnfocusedImage,
                (a) => a);

            base.OnAppearing();

            // Cleared only after base.OnAppearing has returned.
            IsBusy = false;          
        }
    }
}
