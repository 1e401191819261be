// Stands in for Plugin.Geolocator's platform implementation: the phone's location switch is a
// plain setting, taken from the environment variable GEOLOCATION_ENABLED ("false", "0", "no" or
// "off" for switched off; on otherwise).
using System;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    public class Geolocator : IGeolocator
    {
        public Geolocator()
        {
            string setting = Environment.GetEnvironmentVariable("GEOLOCATION_ENABLED")?.Trim().ToLowerInvariant();
            IsGeolocationEnabled = setting is not ("false" or "0" or "no" or "off");
        }

        /// <inheritdoc />
        public bool IsGeolocationEnabled { get; set; }
    }
}
