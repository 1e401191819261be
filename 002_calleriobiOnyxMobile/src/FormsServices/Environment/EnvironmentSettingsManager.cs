/*
 * Loads the app's environment settings from a JSON resource embedded in the assembly that contains
 * App and keeps them in CurrentEnvironmentSettings. LoadAndSetupEnvironmentSettingsAsync first
 * reads and checks the resource, then InitEnvironmentSettingsAsync reads it again and stores the
 * result, so the property stays null until that second step succeeds. Both reads reject settings
 * whose DataAccessConfiguration fails its validity check.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.Environment;
using Newtonsoft.Json;

namespace callerio.biOnyx.Mobile.FormsServices.Environment
{
    /// <summary>
    /// Class for manging environment settings.
    /// </summary>
    public class EnvironmentSettingsManager : IEnvironmentSettingsManager
    {
        /// <inheritdoc cref="IEnvironmentSettingsManager.CurrentEnvironmentSettings" />
        public EnvironmentSettings CurrentEnvironmentSettings { get; private set; } = null!;

        /// <inheritdoc cref="IEnvironmentSettingsManager.LoadAndSetupEnvironmentSettingsAsync" />
        public async Task LoadAndSetupEnvironmentSettingsAsync()
        {
            // A null result from the first read ends with ArgumentNullException before anything is
            // stored.
            if (await this.GetEnvironmentSettingsAsync().ConfigureAwait(true) is not EnvironmentSettings environmentSettings)
            {
                throw new ArgumentNullException(nameof(environmentSettings));
            }

            await this.InitEnvironmentSettingsAsync().ConfigureAwait(true);
        }

        #region Utils

        private async Task<EnvironmentSettings?> GetEnvironmentSettingsAsync()
        {
            EnvironmentSettings? environmentSettings;
            Assembly assembly = typeof(App).GetTypeInfo().Assembly;

            string configResourceName = "callerio.biOnyx.Mobile.Resources.Config.ReleaseConfig.json";

            // Null when no resource has that name, in which case the StreamReader constructor
            // throws ArgumentNullException.
            Stream? resource = assembly.GetManifestResourceStream(configResourceName);
            try
            {
                using StreamReader configReader = new StreamReader(resource!);
                environmentSettings = JsonConvert.DeserializeObject<EnvironmentSettings>(
                    await configReader.ReadToEndAsync().ConfigureAwait(true));

                if (!environmentSettings!.DataAccessConfiguration.IsValidConfiguration())
                {
                    throw new ArgumentException("DataAccessConfiguration is not well formatted, check configuration or pipeline tokens!");
                }
            }
            finally
            {
                // Disposes the stream even when reading, parsing or validation throws.
                resource?.Dispose();
            }

            return environmentSettings;
        }

        /// <inheritdoc cref="IEnvironmentSettingsManager.InitEnvironmentSettingsAsync" />
        public async Task InitEnvironmentSettingsAsync()
        {
            string configResourceName = "callerio.biOnyx.Mobile.Resources.Config.ReleaseConfig.json";

            Assembly assembly = typeof(App).GetTypeInfo().Assembly;
            using Stream? resource = assembly.GetManifestResourceStream(configResourceName);
            if (resource is null)
            {
                // A missing resource is reported here as FileNotFoundException carrying the
                // resource name.
                throw new FileNotFoundException("Configuration file not found!", configResourceName);
            }

            using StreamReader configReader = new StreamReader(resource);
            EnvironmentSettings? environmentSettings = JsonConvert.DeserializeObject<EnvironmentSettings>(
                await configReader.ReadToEndAsync().ConfigureAwait(true));

            if (!environmentSettings!.DataAccessConfiguration.IsValidConfiguration())
            {
                throw new ArgumentException("DataAccessConfiguration is not well formatted, check configuration or pipeline tokens!");
            }

            // Assigned only after validation passes, so a failing call leaves earlier settings in
            // place.
            this.CurrentEnvironmentSettings = environmentSettings;
        }

        #endregion
    }
}
