// Stands in for Sharpnado.Shadows' start-up call (namespace Sharpnado.Shades, as the package has it).
namespace Sharpnado.Shades
{
    /// <summary>Start-up of the shadows library.</summary>
    public static class Initializer
    {
        /// <summary>Gets whether the library logs, as given to <see cref="Initialize"/>.</summary>
        public static bool LoggerEnabled { get; private set; }

        /// <summary>Gets whether the library logs debug messages, as given to <see cref="Initialize"/>.</summary>
        public static bool DebugLogEnabled { get; private set; }

        public static void Initialize(bool loggerEnable, bool debugLogEnable)
        {
            LoggerEnabled = loggerEnable;
            DebugLogEnabled = debugLogEnable;
        }
    }
}
