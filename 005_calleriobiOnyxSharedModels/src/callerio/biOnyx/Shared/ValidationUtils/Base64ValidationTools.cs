using System;

namespace callerio.biOnyx.Shared.ValidationUtils
{
    public static class Base64ValidationTools
    {
        /// <summary>
        /// True for non-empty standard Base64 text (with padding); null and empty text are not Base64.
        /// </summary>
        public static bool IsBase64String(string value)
        {
            if (string.IsNullOrEmpty(value) || value.Length % 4 != 0)
            {
                return false;
            }

            var buffer = new byte[value.Length * 3 / 4];
            return Convert.TryFromBase64String(value, buffer, out _);
        }
    }
}
