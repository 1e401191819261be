/*
 * An exception type whose constructors hand any message, inner exception or serialization data
 * straight to the base Exception, adding no state of its own.
 */
using System;

namespace callerio.biOnyx.Mobile.FormsServices.FirmwareUpdate;

[Serializable]
public class BleUpdateException : Exception
{
    public BleUpdateException()
    {
    }

    public BleUpdateException(string message) : base(message)
    {
    }

    public BleUpdateException(string message, Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// Used when a serialized exception is rebuilt, together with the Serializable attribute.
    /// </summary>
    protected BleUpdateException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
    }
}
