// Stands in for Shiny.BluetoothLE's registration extension (UseBleClient), which puts the BLE
// manager into the Shiny host's services.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Shiny.BluetoothLE;
using Shiny.BluetoothLE.Radio;

namespace Shiny
{
    public static class BleServiceCollectionExtensions
    {
        /// <summary>
        /// Registers IBleManager over the process's radio (BleRadio.Current).
        /// </summary>
        public static IServiceCollection UseBleClient(this IServiceCollection services)
        {
            services.TryAddSingleton<IBleManager>(_ => new BleManager(BleRadio.Current));
            return services;
        }
    }
}
