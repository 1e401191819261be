namespace callerio.biOnyx.Shared.Models.IoT.Messages.Device.Management
{
    /// <summary>
    /// Answer of a device to an (encrypted) factory reset message.
    /// </summary>
    public class EncryptedFactoryResetMessageAnswer : BaseDmiCallResponse
    {
    }

    /// <summary>
    /// Answer to "factoryReset".
    /// </summary>
    public class FactoryResetResponse : EncryptedFactoryResetMessageAnswer
    {
    }
}
