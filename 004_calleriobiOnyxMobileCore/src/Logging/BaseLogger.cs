using System;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.Core.Logging
{
    /// <summary>
    /// Basis für einen Logger
    /// </summary>
    public abstract class BaseLogger : ILogger, IDisposable
    {
        /// <summary>
        /// Verwaltet die im aktuellen Kontext verfügbareBaseLogger-Instanz
        /// </summary>
        private static BaseLogger instance => Activator.CreateInstance(typeof(BaseLogger), string.Empty) as BaseLogger;

        /// <summary>
        /// Verwaltet die im aktuellen Kontext verfügbareBaseLogger-Instanz
        /// </summary>
        public static BaseLogger Instance => instance;

        /// <summary>
        /// Der Name der Log-Kategorie
        /// </summary>
        protected readonly string categoryName;

        /// <summary>
        /// Initialisiert eine neue Instanz der<see cref="BaseLogger"/>-Klasse
        /// </summary>
        protected BaseLogger(string categoryName)
        {
            // The name is stored without checks, so a null or empty category is kept as given.
            this.categoryName = categoryName;
        }

        /// <summary>
        /// Wird im Falle der Zerstörung der<see cref="BaseLogger"/>-Instanzen aufgerufen
        /// </summary>
        ~BaseLogger()
        {
            // Runs only if Dispose was never called. Overrides get false here and must touch only
            // unmanaged state, because other managed objects may already be finalized.
            this.Dispose(false);
        }

        /// <summary>
        /// Öffnet den angegebenen Scope
        /// </summary>
        /// <returns>Die angegebene Scope</returns>
        public IDisposable BeginScope<TState>(TState state) => NoOpScope.Value;

        /// <summary>
        /// Scope ohne eigene Ressourcen
        /// </summary>
        private sealed class NoOpScope : IDisposable
        {
            public static readonly NoOpScope Value = new NoOpScope();

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Ermittelt ob für den aktuell angegebenenLogLevelentsprechende Informationen geloggt werden
        /// </summary>
        /// <returns>TRUE wenn für dasLogLevelInformationen geloggt werden. Sonst FALSE</returns>
        public virtual bool IsEnabled(LogLevel logLevel) => true;

        /// <summary>
        /// Speichert die angegebene Logging Informationen
        /// </summary>
        public abstract void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter);

        /// <summary>
        /// Gibt die Instanz frei
        /// </summary>
        public void Dispose()
        {
            // Passing true tells overrides they may also release managed resources.
            this.Dispose(true);
            // After a full cleanup, suppressing finalization keeps the finalizer from calling
            // Dispose(false) a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Überschreibbar Zerstörung der<see cref="BaseLogger"/>-Instanzen
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Liefert die Text-Repräsentation des angegebenenLogLevels
        /// </summary>
        /// <returns>Die Text-Repräsentation desLogLevels</returns>
        protected static string GetLogLevelString(LogLevel logLevel)
        {
            // Each writable severity maps to its enum name. LogLevel.None and values outside the
            // enum throw instead.
            switch (logLevel)
            {
                case LogLevel.Trace:
                    {
                        return "Trace";
                    }
                case LogLevel.Debug:
                    {
                        return "Debug";
                    }
                case LogLevel.Information:
                    {
                        return "Information";
                    }
                case LogLevel.Warning:
                    {
                        return "Warning";
                    }
                case LogLevel.Error:
                    {
                        return "Error";
                    }
                case LogLevel.Critical:
                    {
                        return "Critical";
                    }
                default:
                    {
                        // LogLevel.None lands here together with undefined casts such as
                        // (LogLevel)42.
                        throw new ArgumentOutOfRangeException(nameof(logLevel));
                    }
            }
        }
    }
}
