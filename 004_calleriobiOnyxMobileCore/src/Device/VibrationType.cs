namespace callerio.biOnyx.Mobile.Core.Device
{
    /// <summary>
    /// Two vibration lengths. The first, normal, is the default value. None asks for no
    /// particular length.
    /// </summary>
    public enum VibrationType
    {
        normal,
        lengthy,
        None,
        Weak = normal,
        Strong = lengthy
    }
}
