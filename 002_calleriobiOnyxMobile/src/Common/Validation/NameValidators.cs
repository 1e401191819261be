using System.Collections.Generic;
using System.Linq;

namespace callerio.biOnyx.Mobile.Common.Validation
{
    /// <summary>
    /// Names of devices, locations, access points and functions: not blank and at most
    /// <see cref="MaxLength"/> characters (the backend's limit for function names).
    /// </summary>
    public static class DisplayNameValidator
    {
        public const int MaxLength = 50;

        public static bool IsValid(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && name.Trim().Length <= MaxLength;
        }
    }

    /// <summary>
    /// Full names of users: 2 to 254 characters, as the user model requires.
    /// </summary>
    public static class UserNameValidator
    {
        public const int MinLength = 2;
        public const int MaxLength = 254;

        public static bool IsValid(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            int length = name.Trim().Length;
            return length >= MinLength && length <= MaxLength;
        }
    }

    /// <summary>
    /// E-mail addresses, checked as the backend's validators check them: one '@' that is neither
    /// the first nor the last character.
    /// </summary>
    public static class EmailAddressValidator
    {
        public static bool IsValid(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return false;
            }

            int index = address.IndexOf('@');
            return index > 0 && index != address.Length - 1 && index == address.LastIndexOf('@');
        }
    }
}
