/*
 * Holds the editable name, additional info and profile image of a user and reports through
 * IsChanged whether the last setter call altered a value. IsValid combines a valid name with a
 * pending change, which is what enables saving.
 */
using callerio.biOnyx.Mobile.Common.Validation;
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Mvvm;
using System.ComponentModel;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.Users.EditUser
{
    public class EditUserViewModel : BindableBase, IChangeTracking
    {
        private UserDetailsDTO userDetails;
        private ImageSource profileImageSource;
        private bool isChanged;
        private string name;
        private string additionalInfo;

        /// <summary>
        /// For example, a freshly accepted model has IsChanged false, so IsValid is false. Typing a
        /// new name that passes UserNameValidator makes it true.
        /// </summary>
        public bool IsValid => UserNameValidator.IsValid(Name) && IsChanged;

        public bool IsChanged
        {
            get => isChanged;
            set
            {
                SetProperty(ref isChanged, value);
                // IsValid depends on IsChanged, so it is raised here; otherwise bindings and
                // commands watching IsValid would not refresh.
                RaisePropertyChanged(nameof(IsValid));
            }
        }

        public UserDetailsDTO UserDetails
        {
            get => userDetails;
            set
            {
                // IsChanged takes SetProperty's result, which is true only when the new value
                // differs from the stored one. User is raised too, because it is derived from
                // UserDetails.
                IsChanged = SetProperty(ref userDetails, value);
                RaisePropertyChanged(nameof(User));
            }
        }

        public UserDTO User => UserDetails?.User;

        public string Name
        {
            get => name;
            set => IsChanged = SetProperty(ref name, value);
        }

        public string AdditionalInfo
        {
            get => additionalInfo;
            set => IsChanged = SetProperty(ref additionalInfo, value);
        }

        public ImageSource ProfileImageSource
        {
            get => profileImageSource;
            set => IsChanged = SetProperty(ref profileImageSource, value);
        }

        public EditUserViewModel()
        {
        }

        /// <summary>
        /// Each assignment goes through a tracking setter, so the new instance starts with
        /// IsChanged true until AcceptChanges is called. The details must carry a non-null User,
        /// because the next line reads from it.
        /// </summary>
        public EditUserViewModel(UserDetailsDTO userDetails, ImageSource profileImageSource)
        {
            UserDetails = userDetails;
            Name = User.DisplayName;
            AdditionalInfo = User.AdditionalInfo;
            ProfileImageSource = profileImageSource;
        }

        public void AcceptChanges()
            => IsChanged = false;
    }
}
