/*
 * Creates a new AppCenterLogger for each requested category, with no caching, and disposal has
 * nothing to release.
 */
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.Core.Logging
{
    public sealed class AppCenterLoggerProvider : ILoggerProvider
    {
        public ILogger CreateLogger(string categoryName)
        {
            return new AppCenterLogger(categoryName);
        }

        public void Dispose()
        {
        }
    }
}
