using System.ComponentModel;
using callerio.biOnyx.Mobile.Common.Validation;
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Mvvm;

namespace callerio.biOnyx.Mobile.Views.Users.EditAdmin
{
    public class EditAdminViewModel : BindableBase, IChangeTracking
    {
        private UserDetailsDTO userDetails;
        private object profileImage;
        private bool isChanged;
        private string name;
        private string additionalInfo;

        /// <summary>
        /// Valid means a usable name and a pending change, so Save stays disabled until something
        /// is actually edited.
        /// </summary>
        public bool IsValid => UserNameValidator.IsValid(Name) && IsChanged;

        public bool IsChanged { get => isChanged; set { SetProperty(ref isChanged, value); RaisePropertyChanged(nameof(IsValid)); } }

        /// <summary>
        /// IsChanged is set only when the value differs, so assigning an equal value leaves it as is.
        /// User is raised too because it is derived from UserDetails.
        /// </summary>
        public UserDetailsDTO UserDetails { get => userDetails; set { if (SetProperty(ref userDetails, value)) IsChanged = true; RaisePropertyChanged(nameof(User)); } }

        public UserDTO User => UserDetails?.User;

        /// <summary>
        /// Like most setters here, this sets IsChanged from this one assignment only, not from the
        /// whole object.
        /// </summary>
        public string Name { get => name; set => IsChanged = SetProperty(ref name, value); }

        public string AdditionalInfo { get => additionalInfo; set => IsChanged = SetProperty(ref additionalInfo, value); }

        public object ProfileImage { get => profileImage; set => IsChanged = SetProperty(ref profileImage, value); }

        public EditAdminViewModel() { }

        /// <summary>
        /// Each assignment marks the object changed, so callers call AcceptChanges afterwards.
        /// userDetails and its User must be non-null or reading DisplayName throws.
        /// </summary>
        public EditAdminViewModel(UserDetailsDTO userDetails, object profileImage)
        {
            this.UserDetails = userDetails;
            this.Name = User.DisplayName;
            this.AdditionalInfo = User.AdditionalInfo;
            this.ProfileImage = profileImage;
        }

        /// <summary>
        /// Clears the dirty flag. Callers use this after loading so the initial values count as the
        /// baseline.
        /// </summary>
        public void AcceptChanges()
        {
            this.IsChanged = false;
        }
    }
}
