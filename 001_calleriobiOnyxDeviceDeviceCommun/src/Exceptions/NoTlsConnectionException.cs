namespace callerio.biOnyx.Device.DeviceCommunication.Exceptions
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// The exception that is thrown when the connection is not TLS.
	/// </summary>
	[Serializable]
	public class NoTlsConnectionException : Exception
	{
		public NoTlsConnectionException()
		{
		}

		public NoTlsConnectionException(string message)
			: base(message)
		{
		}

		public NoTlsConnectionException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Needed so the [Serializable] exception can be rebuilt from serialized data.
		/// </summary>
		protected NoTlsConnectionException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
