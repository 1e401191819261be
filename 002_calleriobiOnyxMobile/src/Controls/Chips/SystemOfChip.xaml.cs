/*
 * Chip that shows whose system the user is in and marks the user's role by colour, but only in
 * comfort mode. Three bindable properties feed it. A change to the owner rewrites the text. A
 * change to either the role or comfort mode runs the same callback, which first decides visibility
 * and then, only if the chip is visible, picks the unchecked colour from application resources.
 * The chip can only become visible through one of those two changes, so the colour is refreshed
 * whenever it appears.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Shared.Models.DTO.User;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Chips
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [SuppressMessage("IDE1006", "IDE1006:Benennungsstile", Justification = "Xamarin")]
    public partial class SystemOfChip : Chip
    {
        public static readonly BindableProperty SystemOwnerProperty = BindableProperty.Create(
            nameof(SystemOwner),
            typeof(string),
            typeof(SystemOfChip),
            string.Empty,
            propertyChanged: OnSystemOwnerChanged);
        public static readonly BindableProperty UserRoleProperty = BindableProperty.Create(
            nameof(UserRole),
            typeof(UserRole),
            typeof(SystemOfChip),
            UserRole.Guest,
            propertyChanged: OnUserRoleChanged);
        /// <summary>
        /// Reuses the role callback so that toggling comfort mode re-evaluates visibility and
        /// colour exactly as a role change does.
        /// </summary>
        public static readonly BindableProperty IsComfortModeProperty = BindableProperty.Create(
            nameof(IsComfortMode),
            typeof(bool),
            typeof(SystemOfChip),
            default,
            propertyChanged: OnUserRoleChanged);

        public string SystemOwner
        {
            get => (string)GetValue(SystemOwnerProperty);
            set => SetValue(SystemOwnerProperty, value);
        }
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

        public SystemOfChip()
        {
            InitializeComponent();
            // With the defaults (comfort mode off, role Guest) the chip starts hidden, and no
            // colour is set until a later property change shows it.
            UpdateVisibility();
        }

        private static void OnUserRoleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SystemOfChip chip)
            {
                chip.UpdateUserRole();
            }
        }
        private static void OnSystemOwnerChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SystemOfChip chip)
            {
                chip.UpdateSystemOwner();
            }
        }

        private void UpdateUserRole()
        {
            UpdateVisibility();

            if (!IsVisible)
            {
                // no need to update anything as long chip is invisible
                return;
            }

            UpdateColor();
        }
        private void UpdateSystemOwner()
        {
            // Inserts the owner into the localised SystemOf pattern using the current culture; an
            // empty owner leaves just the pattern's surrounding text.
            Text = string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                Translations.SystemOf,
                SystemOwner);
        }

        private void UpdateColor()
        {
            // Maps the role to a resource key; for example, SubAdmin looks up
            // GuestAdminMarkingColor, and any role outside the five listed falls back to
            // UserNoRoleColor.
            Application.Current.Resources.TryGetValue(
                UserRole switch
                {
                    UserRole.Guest => "UserNoRoleColor",
                    UserRole.General => "UserWithAppFunctionsMarkingColor",
                    UserRole.SubAdmin => "GuestAdminMarkingColor",
                    UserRole.FloorAdmin => "SysAdminMarkingColor",
                    UserRole.SystemAdmin => "AdminMarkingColor",
                    _ => "UserNoRoleColor",
                },
                out var color);
            UncheckedColor = (Color)color;
        }
        private void UpdateVisibility()
        {
            // The chip is shown only when both conditions hold: comfort mode is on and the role is
            // something other than Guest.
            if (!IsComfortMode)
            {
                IsVisible = false;
                return;
            }

            if (UserRole == UserRole.Guest)
            {
                IsVisible = false;
                return;
            }

            IsVisible = true;
        }
    }
}
