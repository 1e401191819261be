/*
 * Contract for storing a Wi-Fi password by SSID, checking whether an SSID is known, and reading
 * the known password without an SSID.
 */
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.DataAccess.Wifi
{
    public interface IWifiRepository
    {
        Task<string> GetPasswordForKnownWifiAsync();

        Task StorePasswordForKnownWifiAsync(string ssid, string password);

        Task<bool> CheckKnownWifiAsync(string ssid);
    }
}
