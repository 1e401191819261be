/*
 * Represents one permission type with Permitted and IsEnabled flags that raise change
 * notifications, a reference to its group view model, and a visibility that hides only the
 * UserPinChange type. The group reference is stored but never read here, so a disabled group does
 * not change this item's IsEnabled.
 */
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Mvvm;
using System.ComponentModel;

namespace callerio.biOnyx.Mobile.Controls.Permissions {
    public class PermissionTypeViewModel : BindableBase {

        public PermissionTypeEnum PermissionType { get; }

        private bool permitted;

        public bool Permitted {
            get {
                return permitted;
            }
            set {
                SetProperty(ref permitted, value);
            }
        }

        private bool isEnabled;

        public bool IsEnabled {
            get {
                return isEnabled;
            }
            set {
                SetProperty(ref isEnabled, value);
            }
        }

        private PermissionTypeGroupViewModel permissionGroup;

        public PermissionTypeGroupViewModel PermissionGroup {
            get {
                return permissionGroup;
            }
            set {
                SetProperty(ref permissionGroup, value);
            }
        }

        /// <summary>
        /// Derived from the read-only PermissionType, so it never changes and needs no
        /// notification.
        /// </summary>
        public bool IsVisible => PermissionType != PermissionTypeEnum.UserPinChange;

        public PermissionTypeViewModel(PermissionTypeEnum permissionType, PropertyChangedEventHandler propertyChanged = null, bool isEnabled = true, bool permitted = true, PermissionTypeGroupViewModel permissionGroup = null) {
            PermissionType = permissionType;
            // Set before the handler is attached, so the handler never hears about the initial
            // group.
            PermissionGroup = permissionGroup;
            // The handler is attached before the flags are set, and both fields start false, so
            // the default true values raise IsEnabled and Permitted while false values raise
            // nothing.
            this.PropertyChanged += propertyChanged;
            this.IsEnabled = isEnabled;
            this.Permitted = permitted;
        }

    }

}
