/*
 * Builds resource path strings for Lottie animation JSON files under one shared folder prefix. A
 * nested class also derives a language-specific variant from the current culture.
 */
using System.Globalization;

namespace callerio.biOnyx.Mobile.Constants
{
    public static class LottiePaths
    {
        private const string LottieFolderPath = "Resources.Lottie.";

        public static string Enroll { get; } = $"{LottieFolderPath}enroll.json";
        public static string Move { get; } = $"{LottieFolderPath}move.json";
        public static string Up { get; } = $"{LottieFolderPath}up.json";
        public static string DeviceSearch { get; } = $"{LottieFolderPath}device_search.json";

        public static class LanguageLotties
        {
            private static string UseLanguageLottie(string LottiePath)
            {
                var language = string.Empty;

                if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "de")
                {
                    language = "de";
                }

                // Any language other than German ends here, so the caller gets an empty string
                // rather than a path.
                if (string.IsNullOrEmpty(language))
                {
                    return string.Empty;
                }

                // For example, Resources.Lottie.anheben.json becomes
                // Resources.Lottie.de.anheben.json.
                return LottiePath.Replace(LottieFolderPath, $"{LottieFolderPath}{language}.");
            }
            
            /// <summary>
            /// Evaluated once when the nested class initializes, so a later culture change does not
            /// update it.
            /// </summary>
            public static readonly string Anheben = UseLanguageLottie($"{LottieFolderPath}anheben.json");
        }
    }
}
