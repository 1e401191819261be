/*
 * Wraps a user overview DTO as a selectable list row, deriving invited and admin flags, an icon
 * name and an image opacity from it. Equality and hashing cover the DTO, these derived values and
 * the selection state.
 */
namespace callerio.biOnyx.Mobile.Views.Restore.FromAdmin
{
    using System;
    using System.Collections.Generic;
    using callerio.biOnyx.Mobile.Common.ViewModels;
    using callerio.biOnyx.Shared.Models.DTO.User;
    using Xamarin.Forms;

    public class SelectedUserViewModel : SelectableViewModel
    {
        public SelectedUserViewModel(UserOverviewDTO user, bool isDummy = false)
        {
            // A null DTO is rejected at construction, so every derived property can read User
            // without a null check.
            this.User = user ?? throw new ArgumentNullException(nameof(user));
        }

        public UserOverviewDTO User { get; }

        /// <summary>
        /// A user counts as invited when its UserId is present but equals Guid.Empty.
        /// </summary>
        public bool IsInvitedUser => this.User.UserId != null && this.User.UserId == Guid.Empty;

        /// <summary>
        /// Any role other than NoRole counts, but an invited user never counts as admin, even if a
        /// role is set.
        /// </summary>
        public bool IsAdminUser => this.User.UserRole != UserRole.NoRole && !this.IsInvitedUser;

        public bool IsDisabled => this.User.IsDisabled;

        public string DetailsIcon => this.GetDetailsIcon();

        /// <summary>
        /// Enabled users draw at full opacity (1); disabled users draw at 0.4.
        /// </summary>
        public double ImageOpacity => this.IsDisabled == false ? 1 : 0.4;

        private string GetDetailsIcon()
        {
            // Invited users get "info_grey"; every other user gets "arrow_right".
            if (this.IsInvitedUser == true)
            {
                return "info_grey";
            }

            return "arrow_right";
        }

        /// <summary>
        /// IsSelected is part of equality, so two wrappers around the same DTO stop being equal
        /// once only one of them is selected.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is SelectedUserViewModel user2
                && EqualityComparer<UserOverviewDTO>.Default.Equals(this.User, user2.User)
                && this.IsInvitedUser == user2.IsInvitedUser
                && this.IsAdminUser == user2.IsAdminUser
                && this.IsDisabled == user2.IsDisabled
                && this.DetailsIcon == user2.DetailsIcon
                && this.IsSelected == user2.IsSelected;
        }

        public override int GetHashCode()
        {
            // Combines the same members Equals compares, so equal objects hash equally. Because
            // IsSelected is included, the hash changes when selection toggles, and an instance
            // used as a hash key must not change its selection while stored.
            int hashCode = 1707594789;
            hashCode = (hashCode * (-1521134295)) + EqualityComparer<UserOverviewDTO>.Default.GetHashCode(this.User);
            hashCode = (hashCode * (-1521134295)) + this.IsInvitedUser.GetHashCode();
            hashCode = (hashCode * (-1521134295)) + this.IsAdminUser.GetHashCode();
            hashCode = (hashCode * (-1521134295)) + this.IsDisabled.GetHashCode();
            hashCode = (hashCode * (-1521134295)) + this.IsSelected.GetHashCode();
            hashCode = (hashCode * (-1521134295)) + EqualityComparer<string>.Default.GetHashCode(this.DetailsIcon);

            return hashCode;
        }
    }
}
