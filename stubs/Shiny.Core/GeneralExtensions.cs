// Stands in for Shiny's GeneralExtensions (string helpers).
namespace Shiny
{
    public static class GeneralExtensions
    {
        /// <summary>
        /// True when the string is null, empty or only white space.
        /// </summary>
        public static bool IsEmpty(this string value) => string.IsNullOrWhiteSpace(value);
    }
}
