/*
 * Maps a user role to a role image name. It accepts either a bare UserRole or a UserRoleMode that
 * also carries an IsComfortMode flag. A bare role is wrapped as comfort mode, so its image is
 * always shown. A UserRoleMode with IsComfortMode false, null, or any other type gives
 * roletype_none.
 */
using callerio.biOnyx.Shared.Models.DTO.User;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Converters
{
    public class UserRoleToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            UserRoleMode userRoleMode = null;

            if(value is UserRoleMode)
            {
                userRoleMode = value as UserRoleMode;
            }
            else if(value is UserRole)
            {
                var userRole = (UserRole)value;
                userRoleMode = new UserRoleMode
                {
                    UserRole = userRole,
                    IsComfortMode = true
                };
            }

            if (userRoleMode is not null && userRoleMode.IsComfortMode)
            {
                // Example: Admin in comfort mode gives roletype_administrator. An unlisted role
                // throws ArgumentOutOfRangeException.
                return userRoleMode.UserRole switch
                {
                    UserRole.None => "roletype_none",
                    UserRole.RegularUserWithAppFunctions => "roletype_userwithappfunctions",
                    UserRole.SalesPartner => "roletype_ekeypartner",
                    UserRole.Admin => "roletype_administrator",
                    UserRole.SystemAdmin => "roletype_systemadmin",
                    _ => throw new ArgumentOutOfRangeException(string.Format("The given UserRole {0} is not supported", userRoleMode.UserRole)),
                };
            }
            else
            {
                // Outside comfort mode, the image is the same one used for UserRole.None.
                return "roletype_none";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The parameterless constructor supports object initializers, as used in Convert, and the
    /// other constructor sets both properties at once.
    /// </summary>
    public class UserRoleMode
    {
        public UserRoleMode() { }

        public UserRoleMode(UserRole userRole, bool isComfortMode)
        {
            UserRole = userRole;
            IsComfortMode = isComfortMode;
        }

        public UserRole UserRole { get; set; }

        public bool IsComfortMode { get; set; }
    }
}
