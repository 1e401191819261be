/*
 * Holds the add-user form fields and keeps their validation errors in step with them: changing the
 * name or the role flag re-runs the required-field check. A standard user needs a name that is not
 * blank and passes UserNameValidator. For a user with the app-functions role both errors are
 * cleared, so the name may stay empty.
 */
using callerio.biOnyx.Mobile.Common.ViewModels;
using callerio.biOnyx.Mobile.Common.Validation;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.Users.NewUser.Add
{
    public class NewUserViewModel : ValidateableViewModel
    {
        private string fullName;
        private string additionalInformation;
        private ImageSource profilePicture;
        private bool isUserWithAppFunctionsRole;

        public ImageSource ProfilePicture
        {
            get => this.profilePicture;
            set =>
                this.SetProperty(ref this.profilePicture, value);
        }

        public string FullName
        {
            get => this.fullName;
            set
            {
                this.SetProperty(ref this.fullName, value);
                this.CheckRequiredFields();
            }
        }

        public string AdditionalInformation
        {
            get => this.additionalInformation;
            set =>
                this.SetProperty(ref this.additionalInformation, value);
        }

        public bool IsUserWithAppFunctionsRole
        {
            get => this.isUserWithAppFunctionsRole;
            set
            {
                // IsStandardUser is computed, so its change is raised by hand. The check must
                // rerun because the name rules depend on the role.
                this.SetProperty(ref this.isUserWithAppFunctionsRole, value);
                this.CheckRequiredFields();
                this.RaisePropertyChanged(nameof(this.IsStandardUser));
            }
        }

        public bool IsStandardUser => !this.IsUserWithAppFunctionsRole;

        public NewUserViewModel()
        {
            // Setting through the properties runs CheckRequiredFields at once, so a fresh form
            // already has its empty name checked as a standard user.
            this.IsUserWithAppFunctionsRole = false;
            this.FullName = string.Empty;
            this.AdditionalInformation = string.Empty;
        }

        private void CheckRequiredFields()
        {
            if (this.IsStandardUser)
            {
                // Both errors are recorded under the key CheckRequiredFields, not under FullName.
                this.SetRequiredError(string.IsNullOrWhiteSpace(this.FullName), nameof(this.CheckRequiredFields));
                this.SetUserNameLengthError(UserNameValidator.IsValid(this.FullName), nameof(this.CheckRequiredFields));
            }
            else
            {
                this.SetRequiredError(false, nameof(this.CheckRequiredFields));
                this.SetUserNameLengthError(true, nameof(this.CheckRequiredFields));
            }
        }
    }
}
