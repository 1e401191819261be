/*
 * Shows the chip only when comfort mode is on and the bound role is the app-functions user role.
 * Both bindable properties send changes to one static callback, which recomputes visibility from
 * the current values of both, so the order in which they are set makes no difference.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using callerio.biOnyx.Shared.Models.DTO.User;

namespace callerio.biOnyx.Mobile.Controls.Chips
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserWithAppFunctionsChip : Chip
    {
        /// <summary>
        /// Each role change runs OnUserRoleChanged, which recalculates visibility.
        /// </summary>
        public static readonly BindableProperty UserRoleProperty = BindableProperty.Create(
            nameof(UserRole),
            typeof(UserRole),
            typeof(UserWithAppFunctionsChip),
            null,
            BindingMode.OneWay,
            propertyChanged: OnUserRoleChanged
        );

        public UserRole UserRole
        {
            set { SetValue(UserRoleProperty, value); }
            get => (UserRole)GetValue(UserRoleProperty);
        }

        /// <summary>
        /// Uses the role's change callback, so toggling comfort mode also re-evaluates visibility.
        /// </summary>
        public static readonly BindableProperty IsComfortModeProperty = BindableProperty.Create(
            nameof(IsComfortMode),
            typeof(bool),
            typeof(UserRoleChip),
            null,
            BindingMode.OneWay,
            propertyChanged: OnUserRoleChanged
        );

        public bool IsComfortMode
        {
            set { SetValue(IsComfortModeProperty, value); }
            get => (bool)GetValue(IsComfortModeProperty);
        }

        public UserWithAppFunctionsChip()
        {
            InitializeComponent();
        }

        static void OnUserRoleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Bindables of any other type are ignored.
            if (bindable is UserWithAppFunctionsChip chip)
            {
                chip.UpdateUserRole();
            }
        }
        
        private void UpdateUserRole()
        {
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            // Comfort mode true with role UserWithAppFunctions shows the chip, and any other
            // combination hides it.
            IsVisible = IsComfortMode && UserRole == UserRole.UserWithAppFunctions;
        }
    }
}
