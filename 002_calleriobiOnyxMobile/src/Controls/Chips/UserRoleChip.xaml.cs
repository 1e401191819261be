/*
 * Shows a user's role as a colored chip, but only in comfort mode. Changes to either bindable
 * property go through one handler, which first recomputes visibility. When the chip is visible,
 * the handler looks up a role-specific color in the application resources and sets it as the
 * unchecked color. The constructor sets the initial visibility before any binding arrives.
 */
using System.Diagnostics.CodeAnalysis;

using callerio.biOnyx.Shared;
using callerio.biOnyx.Shared.Models.DTO.User;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Chips
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserRoleChip : Chip
    {
        public static readonly BindableProperty UserRoleProperty = BindableProperty.Create("UserRole", typeof(UserRole), typeof(UserRoleChip), null, defaultBindingMode: BindingMode.OneWay, propertyChanged: OnUserRoleChanged);
        /// <summary>
        /// Uses the same change handler as UserRole, so toggling comfort mode re-runs the
        /// visibility and color update.
        /// </summary>
        public static readonly BindableProperty IsComfortModeProperty = BindableProperty.Create("IsComfortMode", typeof(bool), typeof(UserRoleChip), null, defaultBindingMode: BindingMode.OneWay, propertyChanged: OnUserRoleChanged);

        public UserRole UserRole
        {
            get => (UserRole)GetValue(UserRoleProperty);
            set => SetValue(UserRoleProperty, value);
        }

        public bool IsComfortMode
        {
            get => (bool)GetValue(IsComfortModeProperty);
            set => SetValue(IsComfortModeProperty, value);
        }

        public UserRoleChip()
        {
            InitializeComponent();

            // Runs before bindings apply, so the starting visibility comes from the default
            // property values.
            UpdateVisibility();
        }

        private static void OnUserRoleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is UserRoleChip item)
            {
                item.UpdateUserRole();
            }
        }

        private void UpdateUserRole()
        {
            UpdateVisibility();

            // The color lookup is skipped while the chip is hidden, so the color is refreshed only
            // when the chip is visible after a change.
            if (!IsVisible)
            {
                return;
            }

            UpdateColor();
        }

        private void UpdateColor()
        {
            object res;
            switch (UserRole)
            {
                case UserRole.NoRole:
                    Application.Current.Resources.TryGetValue("UserNoRoleColor", out res);
                    break;
                case UserRole.Operator:
                    Application.Current.Resources.TryGetValue("UserWithAppFunctionsMarkingColor", out res);
                    break;
                case UserRole.GuestAdmin:
                    Application.Current.Resources.TryGetValue("GuestAdminMarkingColor", out res);
                    break;
                case UserRole.RehaeSystemAdmin:
                    Application.Current.Resources.TryGetValue("SysAdminMarkingColor", out res);
                    break;
                case UserRole.Admin:
                    Application.Current.Resources.TryGetValue("AdminMarkingColor", out res);
                    break;
                // Any role not listed above uses the same resource key as NoRole.
                default:
                    Application.Current.Resources.TryGetValue("UserNoRoleColor", out res);
                    break;
            }
            this.UncheckedColor = (Color)res;
        }

        private void UpdateVisibility()
        {
            // With comfort mode off, the chip is hidden whatever the role. With it on, only NoRole
            // is hidden, so an Admin role shows the chip.
            if (IsComfortMode == false)
            {
                IsVisible = false;
                return;
            }

            if (UserRole == UserRole.NoRole)
            {
                IsVisible = false;
            }
            else
            {
                IsVisible = true;
            }
        }
    }
}
