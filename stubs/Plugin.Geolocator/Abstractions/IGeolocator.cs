// Stands in for Plugin.Geolocator's IGeolocator (the phone's location service).
namespace Plugin.Geolocator.Abstractions
{
    public interface IGeolocator
    {
        /// <summary>
        /// Whether the location service is switched on.
        /// </summary>
        bool IsGeolocationEnabled { get; }
    }
}
