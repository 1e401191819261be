/*
 * Holds the current environment settings, which are set up through two async calls.
 */
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Environment;

public interface IEnvironmentSettingsManager
{
    public EnvironmentSettings CurrentEnvironmentSettings { get; }

    Task InitEnvironmentSettingsAsync();
    Task LoadAndSetupEnvironmentSettingsAsync();
}
