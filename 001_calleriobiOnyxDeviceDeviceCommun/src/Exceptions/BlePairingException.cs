namespace callerio.biOnyx.Device.DeviceCommunication.Exceptions
{
	using System;

	/// <summary>
	/// The exception that is thrown when no operational BLE connection could be established.
	/// </summary>
	public class BlePairingException : Exception
	{
		public BlePairingException()
		{
		}

		public BlePairingException(string message)
			: base(message)
		{
		}

		public BlePairingException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
