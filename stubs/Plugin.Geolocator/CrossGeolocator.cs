// Stands in for Plugin.Geolocator's CrossGeolocator (the plugin's shared instance).
using System;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        private static readonly Lazy<IGeolocator> Implementation = new Lazy<IGeolocator>(() => new Geolocator());

        /// <summary>
        /// Whether the plugin runs on this platform.
        /// </summary>
        public static bool IsSupported => true;

        public static IGeolocator Current => Implementation.Value;
    }
}
