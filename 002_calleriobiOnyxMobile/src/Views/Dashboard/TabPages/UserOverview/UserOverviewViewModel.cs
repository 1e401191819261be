/*
 * Wraps a user overview DTO for display, deriving the invited, admin and disabled flags, chip and
 * schedule visibility, icon names and image opacity. A dummy instance, built by the static
 * factory, turns off the user-based flags so a placeholder row can be shown. Comfort mode controls
 * whether the role chips and the time schedule control appear. Equality compares the DTO together
 * with the derived flags.
 */
using callerio.biOnyx.Mobile.Converters;
using callerio.biOnyx.Shared.Models.DTO.User;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.UserOverview
{
    public class UserOverviewViewModel
    {
        public bool IsComfortMode { get; }

        public UserOverviewDTO User { get; }

        public bool IsDummy { get; }

        /// <summary>
        /// An empty UserId marks an invited user; a dummy is never counted as invited.
        /// </summary>
        public bool IsInvitedUser => !IsDummy && User.UserId == Guid.Empty;

        /// <summary>
        /// Any role other than User counts as admin, but only for a real user who is not invited.
        /// </summary>
        public bool IsAdminUser => !IsDummy && User.UserRole != UserRole.User && !IsInvitedUser;

        public bool IsDisabled => !IsDummy && User.IsDisabled;

        public object UserRoleIcon => GetUserRoleIcon();

        public string DetailsIcon => GetDetailsIcon();

        public string TimeScheduleIcon => GetTimeScheduleIcon();

        /// <summary>
        /// The constructor rejects a null user, so after construction this returns a new instance
        /// pairing the role with the comfort mode.
        /// </summary>
        public UserRoleMode UserRoleMode
        {
            get
            {
                if (User != null)
                {
                    return new UserRoleMode()
                    {
                        IsComfortMode = IsComfortMode,
                        UserRole = User.UserRole
                    };
                }
                return null;
            }
        }

        /// <summary>
        /// A disabled user's image is drawn at 0.4 opacity, and every other user's at full opacity.
        /// </summary>
        public double ImageOpacity
        {
            get
            {
                if (IsDisabled)
                    return 0.4;
                return 1.0;
            }
        }

        /// <summary>
        /// A dummy shows both chips whatever its role; real users need comfort mode as well.
        /// </summary>
        public bool IsUserRoleChipVisible => IsDummy || (IsComfortMode && User.UserRole != UserRole.User);

        public bool IsUserWithAppFunctionsChipVisible => IsDummy || (IsComfortMode && User.UserRole == UserRole.UserAppOnly);

        /// <summary>
        /// Unlike the chips, a dummy hides this control.
        /// </summary>
        public bool IsTimeScheduleControlVisible => User.IsTimeScheduleAssigned && IsComfortMode && !IsDummy;

        public UserOverviewViewModel(UserOverviewDTO user, bool isDummy = false, bool isComfortMode = true)
        {
            if (user is null)
                throw new ArgumentNullException(nameof(user));

            IsDummy = isDummy;
            User = user;
            IsComfortMode = isComfortMode;
        }

        /// <summary>
        /// Builds a dummy named "&lt;dummy&gt;" with default values in its other fields and comfort
        /// mode on.
        /// </summary>
        public static UserOverviewViewModel CreateDummyUserOverviewViewModel()
        {
            var user = new UserOverviewDTO()
            {
                Name = "<dummy>"
            };

            return new UserOverviewViewModel(user, true, true);
        }

        private object GetUserRoleIcon()
        {
            // A dummy gets an empty string instead of an image from the converter.
            if (IsDummy)
                return string.Empty;

            if (UserRoleMode != null)
                return new UserRoleToImageConverter().Convert(UserRoleMode, null, null, CultureInfo.CurrentCulture);

            return new UserRoleToImageConverter().Convert(User.UserRole, null, null, CultureInfo.CurrentCulture);
        }

        private string GetDetailsIcon()
        {
            if (IsInvitedUser)
                return "info_grey";
            return "arrow_right";
        }

        private string GetTimeScheduleIcon()
        {
            // A user with zero time windows gets the grey icon, while a user with 3 gets the
            // normal one.
            if (User.NumberOfTimeWindows > 0)
                return "icons_ic_timeslot";
            return "icons_ic_timeslot_grey";
        }

        public override bool Equals(object obj)
        {
            return obj is UserOverviewViewModel model &&
                   EqualityComparer<UserOverviewDTO>.Default.Equals(User, model.User) &&
                   IsDummy == model.IsDummy &&
                   IsInvitedUser == model.IsInvitedUser &&
                   IsAdminUser == model.IsAdminUser &&
                   IsDisabled == model.IsDisabled &&
                   DetailsIcon == model.DetailsIcon;
        }

        public override int GetHashCode()
        {
            // Hashes the same values that Equals compares, so equal instances produce equal
            // hashes.
            return HashCode.Combine(User, IsDummy, IsInvitedUser, IsAdminUser, IsDisabled, DetailsIcon);
        }
    }
}
