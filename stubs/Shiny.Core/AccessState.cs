// Stands in for Shiny's AccessState (the answer of a platform permission request).
namespace Shiny
{
    /// <summary>
    /// The state of access to a platform feature (Bluetooth, notifications, push).
    /// </summary>
    public enum AccessState
    {
        Unknown = 0,
        /// <summary>The feature exists but is switched off (e.g. the Bluetooth adapter).</summary>
        Disabled,
        Denied,
        Available
    }
}
