/*
 * Forwards log entries to App Center. Warning, Error and Critical entries become analytics events
 * named by their level string, and Error and Critical entries are also sent through
 * Crashes.TrackError. Each entry carries the last dot-separated segment of the category as
 * "Category" and the formatted text as "Message".
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace callerio.biOnyx.Mobile.Core.Logging
{
    public class AppCenterLogger : BaseLogger
    {
        private readonly string className;

        public AppCenterLogger(string categoryName) : base(categoryName)
        {
            string[]? classNameSplitStrings = categoryName.Split('.');
            // String.Split always returns at least one element, so [^1] always has an element to
            // read. "A.B.MainPage" gives "MainPage", and a name with no dots is kept whole.
            className = classNameSplitStrings[^1];
        }

        public override bool IsEnabled(LogLevel logLevel)
        {
            // Both branches admit exactly Warning, Error and Critical. Shiny categories are
            // matched by prefix, ignoring case.
            if (categoryName.StartsWith("Shiny", StringComparison.OrdinalIgnoreCase))
            {
                // Too verbose
                return logLevel != LogLevel.Trace && logLevel != LogLevel.Debug && logLevel != LogLevel.Information && logLevel != LogLevel.None;
            }

            return logLevel == LogLevel.Error || logLevel == LogLevel.Critical || logLevel == LogLevel.Warning;
        }

        public override void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            string message = formatter(state, exception);

            var eventDictionary = new Dictionary<string, string>
            {
                { "Category", className },
                { "Message", message }
            };

            // An entry with empty text and no exception is dropped, even at an enabled level.
            if (!string.IsNullOrEmpty(message) || exception != null)
            {
                Analytics.TrackEvent(GetLogLevelString(logLevel), eventDictionary);
                if (logLevel == LogLevel.Critical || logLevel == LogLevel.Error)
                {
                    Crashes.TrackError(exception, eventDictionary);
                }
            }
        }
    }
}
