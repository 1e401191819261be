/*
 * Creates file loggers that share one test configuration. The category is cut to its last
 * dot-separated segment, so "App.Services.SyncService" appears as "SyncService" on each line.
 */
using callerio.biOnyx.Mobile.Core.Environment;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;

namespace callerio.biOnyx.Mobile.Core.Logging
{
    public sealed class ConsoleLoggerProvider : ILoggerProvider
    {
        private readonly TestConfiguration testConfiguration;

        public ConsoleLoggerProvider(TestConfiguration testConfiguration)
        {
            this.testConfiguration = testConfiguration;
        }

        public ILogger CreateLogger(string categoryName)
        {
            string categoryNameFQDN = categoryName.Split('.').Last();
            return new ConsoleLogger(categoryNameFQDN, testConfiguration);
        }

        public void Dispose()
        {
        }
    }
}
