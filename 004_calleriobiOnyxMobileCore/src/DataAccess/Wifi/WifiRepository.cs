/*
 * In-memory store for the password of a single Wi-Fi network, held only for the life of this
 * instance. Storing a new SSID and password replaces the previous pair. Both values must be
 * non-empty, so a stored SSID is never null. A null SSID therefore means nothing has been stored
 * yet, and the other methods use it as that signal.
 */
using System;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.DataAccess.Wifi
{
    public class WifiRepository : IWifiRepository
    {
        private string knownSsid;
        private string password;

        public WifiRepository()
        {
            //This needs to be null at startup - We don't know if we have guessed or type something in since start of the app
            knownSsid = null;
            password = null;
        }

        public Task<string> GetPasswordForKnownWifiAsync()
        {
            // Takes no SSID argument: it returns the password of whichever network was stored
            // last, or null before any store.
            if (knownSsid is null)
            {
                return Task.FromResult<string>(null);
            }
            return Task.FromResult(password);
        }

        public Task StorePasswordForKnownWifiAsync(string ssid, string password)
        {
            if (String.IsNullOrEmpty(ssid)) throw new ArgumentException("Ssid cannot be null or empty", "ssid");
            if (String.IsNullOrEmpty(password)) throw new ArgumentException("Password cannot be null or empty", "password");

            knownSsid = ssid;
            this.password = password;
            return Task.CompletedTask;
        }

        public Task<bool> CheckKnownWifiAsync(string ssid)
        {
            if (knownSsid is null)
            {
                return Task.FromResult(false);
            }
            // Plain string equality, so the match is case-sensitive and exact; a null ssid never
            // matches a stored one.
            return Task.FromResult(knownSsid == ssid);
        }
    }
}
