// Stands in for Xamarin.Essentials' Connectivity: the network of this machine. The services the
// app talks to (its cloud API) are reached through this machine's network interfaces, the loopback
// one included, so any interface that is up counts as Internet. The environment variable
// NETWORK_AVAILABLE ("false", "0", "no" or "off") makes it a phone without any network.
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess
        {
            get
            {
                string setting = Environment.GetEnvironmentVariable("NETWORK_AVAILABLE")?.Trim().ToLowerInvariant();
                if (setting is "false" or "0" or "no" or "off")
                {
                    return NetworkAccess.None;
                }

                try
                {
                    return NetworkInterface.GetAllNetworkInterfaces().Any(i => i.OperationalStatus == OperationalStatus.Up
                                                                               || (i.NetworkInterfaceType == NetworkInterfaceType.Loopback && i.OperationalStatus != OperationalStatus.Down))
                        ? NetworkAccess.Internet
                        : NetworkAccess.None;
                }
                catch (NetworkInformationException)
                {
                    return NetworkAccess.Unknown;
                }
            }
        }
    }
}
