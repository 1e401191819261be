namespace callerio.biOnyx.Mobile.Core.Device
{
    /// <summary>
    /// Two vibration lengths. The first, normal, is the default value.
    /// </summary>
    public enum VibrationType
    {
        normal,
        lengthy,
        None,
        Weak,
        Strong
    }
}
