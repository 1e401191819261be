// Stands in for Sharpnado.Tabs' start-up call.
namespace Sharpnado.Tabs
{
    /// <summary>Start-up of the tabs library.</summary>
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
