/*
 * Represents one role choice in role selection, with bindable selection and opacity state. Setting
 * IsSelected or OpacityValue raises change notification through SetProperty. Name and Image are
 * derived from the fixed UserRole and never notify.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.ViewModels;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Shared.Models.DTO.User;
using System;

namespace callerio.biOnyx.Mobile.Views.Users.NewUser.NewAdmin.AddAdmin
{
    public class RoleTypeViewModel : Prism.Mvvm.BindableBase
    {
        private bool isSelected;

        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value);
        }

        public RoleTypeViewModel(UserRole userRole)
        {
            this.UserRole = userRole;
        }

        public UserRole UserRole { get; }

        /// <summary>
        /// Name and Image are computed on each read and throw for any role other than Callerio,
        /// Administrator or UserWithAppFunctions, such as User.
        /// </summary>
        public string Name => GetUserRoleName();

        public string Image => GetUserRoleImage();

        public double OpacityValue
        {
            get => opacityValue;
            set => SetProperty(ref opacityValue, value);
        }

        /// <summary>
        /// Opacity starts at 1.0, fully opaque, until a binding or caller changes it.
        /// </summary>
        private double opacityValue = 1.0;

        private string GetUserRoleName()
        {
            // This switch and the one in GetUserRoleImage cover the same three roles. A role added
            // to one must be added to the other, or reading the missing property throws.
            switch (this.UserRole)
            {
                case UserRole.Callerio: return Translations.CallerioPartner;
                case UserRole.Administrator: return Translations.Administrator;
                case UserRole.UserWithAppFunctions: return Translations.UserWithAppFunctions;
                default: throw new InvalidOperationException($"UserRole {this.UserRole} is not supported for this operation!");
            }
        }


        private string GetUserRoleImage()
        {
            switch (this.UserRole)
            {
                // The returned strings are image names passed on as they are.
                case UserRole.Callerio: return "roletype_ekeypartner";
                case UserRole.Administrator: return "roletype_administrator";
                case UserRole.UserWithAppFunctions: return "roletype_userwithappfunctions";
                default: throw new InvalidOperationException($"UserRole {this.UserRole} is not supported for this operation!");
            }
        }
    }
}
