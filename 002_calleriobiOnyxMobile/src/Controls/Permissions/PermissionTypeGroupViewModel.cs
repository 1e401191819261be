/*
 * Wraps a permission group with an enabled flag and a derived opacity that lets a bound view dim
 * disabled groups. An optional handler passed to the constructor observes its changes.
 */
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Mvvm;
using System.ComponentModel;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Permissions {
    public class PermissionTypeGroupViewModel : BindableBase {

        public PermissionGroupEnum PermissionGroup { get; }

        private bool isEnabled;
        public bool IsEnabled { get {
                return isEnabled;
            } set {
                SetProperty(ref isEnabled, value);
                // Opacity has no backing field, so SetProperty cannot notify it; this raise runs
                // on every assignment, even when IsEnabled did not change.
                RaisePropertyChanged(nameof(Opacity));
            } }

        public double Opacity => IsEnabled ? 1 : 0.5;

        public PermissionTypeGroupViewModel(PermissionGroupEnum group, PropertyChangedEventHandler propertyChanged = null, bool isEnabled = true) {
            PermissionGroup = group;
            // The handler is subscribed before IsEnabled is set, so it sees construction: with
            // isEnabled true the field moves from false and both IsEnabled and Opacity are raised,
            // while with false only Opacity is raised.
            this.PropertyChanged += propertyChanged;
            this.IsEnabled = isEnabled;
        }

    }

}
