/*
 * Frames each outgoing payload with a rolling session id, writes it to an IStreamInterface and
 * waits for the remote side to acknowledge that id, while a loop started by the constructor
 * reassembles and dispatches incoming frames. Incoming chunks pass from the connection's event
 * into a concurrent queue. The loop polls that queue every 10 ms, feeds each chunk through
 * ReceiveState to get complete frames, parses them with Datagram and acts on their command. The
 * sending thread and the loop share sessionId, acknowledgedSessionId and lastSendData; the loop
 * clears lastSendData entries on DataAck or DataNack and replays the current entry on Faulty.
 * Dispose cancels the loop and disposes the connection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Device.DeviceCommunication.SerialProtocol
{
	/// <summary>
	/// Implementation of the serial protocol used to message data to/from biometric device. 
	/// </summary>
	public sealed class SerialProtocolHandler : ICommunication, IDisposable
	{
		private readonly IStreamInterface connection;

		/// <summary>
		/// Last id handed out by GetNextSessionId, or one the remote assigned through SessionIdSet;
		/// both the ack wait and Resend key on it.
		/// </summary>
		private ushort sessionId;

		/// <summary>
		/// Session id from the latest DataAck or DataNack, written by the receive loop and read by
		/// the sending thread; -1 means none, a value no ushort id can match.
		/// </summary>
		private volatile int acknowledgedSessionId = -1;

		/// <summary>
		/// Frames sent but not yet answered, keyed by session id; the sender and the receive loop
		/// both lock the dictionary itself before touching it.
		/// </summary>
		private readonly Dictionary<ushort, byte[]> lastSendData;

		private readonly CancellationTokenSource ctsReceiveTask;

		private readonly ConcurrentQueue<byte[]> receiveStreamQueue;

		/// <summary>
		/// Milliseconds allowed for the SendDataAsync write in SendAsync; the acknowledgement wait
		/// has its own fixed 3000 ms.
		/// </summary>
		private readonly int sendCancellationDelay;

		public event EventHandler<DataReceivedEventArgs> DataReceivedHandler;

		/// <summary>
		/// Initializes a new instance of the <see cref="SerialProtocolHandler"/> class.
		/// For every successful sent of data, handler already returns with acknowledged state.
		/// </summary>
		/// <param name="conn">
		/// [interface] low level serial read and write connection.
		/// </param>
		/// <param name="sendTimeout">
		/// [int] timeout of sending ack.
		/// </param>
		public SerialProtocolHandler(IStreamInterface conn, int sendTimeout = 2000)
		{
			connection = conn;
			sessionId = 0; // Protocol standard: 0 = NONE >0 actual session value, max value 65535
			lastSendData = new Dictionary<ushort, byte[]>();
			ctsReceiveTask = new CancellationTokenSource();
			receiveStreamQueue = new ConcurrentQueue<byte[]>();
			connection.DataReceivedHandler += OnDataReceived;
			sendCancellationDelay = sendTimeout;
			// Started without awaiting; the task runs until ctsReceiveTask is cancelled in
			// Dispose.
			HandleReceiveQueueAsync(ctsReceiveTask.Token);
		}

		private void OnDataReceived(object sender, DataReceivedEventArgs args)
		{
			// Null or empty chunks are dropped here, so the receive loop never sees them.
			if (args.Payload == null || args.Payload.Length == 0)
			{
				return;
			}

			receiveStreamQueue.Enqueue(args.Payload);
		}

		private byte[] BuildSendData(byte[] data)
		{
			ushort nextId = GetNextSessionId();
			var stream = Datagram.CreateSendDataStream(data, nextId);
			if (stream == null)
			{
				throw new InvalidOperationException("SerialProtocolHandler.Send: Datagram.CreateSendDataStream -> returns:null");
			}

			// sessionId equals nextId here. An entry still held for this id, such as a frame never
			// acknowledged before the counter wrapped, is replaced.
			lock (lastSendData)
			{
				lastSendData[sessionId] = stream;
			}
			return stream;
		}

		public bool Send(byte[] data)
		{
			ushort nextId = GetNextSessionId();
			var stream = Datagram.CreateSendDataStream(data, nextId);
			if (stream == null)
			{
				throw new InvalidOperationException("SerialProtocolHandler.Send: Datagram.CreateSendDataStream -> returns:null");
			}

			lock (lastSendData)
			{
				lastSendData[sessionId] = stream;
			}
			// Up to three transmissions of the same frame, each followed by up to 3000 ms of
			// waiting for its ack.
			return SendLoop(stream);
		}

		public async Task<bool> SendAsync(byte[] data)
		{
			var byteArray = BuildSendData(data);
			using var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromMilliseconds(sendCancellationDelay));
			// The token limits only this write, and there is a single attempt with no retry.
			var rtc = await connection
				.SendDataAsync(byteArray, cancellationTokenSource.Token)
				.ConfigureAwait(false);
			var acknowledged = await IsAcknowledgedAsync().ConfigureAwait(false);
			// True only when the write succeeded and the ack for the current session id arrived in
			// time.
			return rtc && acknowledged;
		}

		public bool SendLoop(byte[] data)
		{
			bool sent = false;
			// Worst case is three writes and about 9000 ms blocked before returning false.
			for (int i = 0; i < 3; i++)
			{
				connection.SendData(data);
				if (IsAcknowledged())
				{
					sent = true;
					break;
				}
			}

			return sent;
		}

		public async Task<bool> SendLoopAsync(byte[] data)
		{
			bool sent = false;
			for (int i = 0; i < 3; i++)
			{
				await connection.SendDataAsync(data).ConfigureAwait(false);
			}

			return sent;
		}

		private bool IsAcknowledged()
		{
			var then = DateTime.Now;
			// Checks continuously with no delay, keeping the calling thread busy for up to 3000
			// ms; sessionId is reread on each check, so a SessionIdSet arriving meanwhile changes
			// which ack counts.
			while ((DateTime.Now - then).TotalMilliseconds < 3000)
			{
				if (acknowledgedSessionId == sessionId)
				{
					// Resetting to -1 on both exits stops an old ack from satisfying the next
					// send.
					acknowledgedSessionId = -1;
					return true;
				}
			}

			acknowledgedSessionId = -1;
			return false;
		}

		private async Task<bool> IsAcknowledgedAsync()
		{
			var then = DateTime.Now;
			while ((DateTime.Now - then).TotalMilliseconds < 3000)
			{
				// Fast Poll
				await Task.Delay(10).ConfigureAwait(false);
				if (acknowledgedSessionId == sessionId)
				{
					acknowledgedSessionId = -1;
					return true;
				}
			}

			acknowledgedSessionId = -1;
			return false;
		}

		/// <summary>
		/// Gets the next unique sessionID.
		/// Returns 1 for overrun of session.
		/// </summary>
		/// <returns>unique sessionId[uint16]</returns>
		public ushort GetNextSessionId()
		{
			/* sessionID using the protocol can have a value from 0-65535
            0xYYYY: SessionID as hex string (MSB at the end!) e.g. 0x2010 equals sessionId = 0x1020*/

			sessionId = sessionId == ushort.MaxValue ? (ushort)1 : (ushort)(sessionId + 1); // mod
			// Id 0 is never returned: the first call gives 1, 65534 becomes 65535, and 65535 wraps
			// to 1.
			return sessionId;
		}

		private void Resend()
		{
			lock (lastSendData)
			{
				// Only the frame stored under the current session id can be replayed; if it was
				// already answered or never stored, nothing is sent.
				if (!lastSendData.ContainsKey(sessionId))
				{
					return;
				}

				connection.SendData(lastSendData[sessionId]);
			}
		}

		private void SendControlMessage(byte[] msg)
		{
			if (msg == null)
			{
				return;
			}

			connection.SendData(msg);
		}

		private void SetSessionId(Datagram dg)
		{
			if (!dg.IsValidHeader())
			{
				return;
			}

			// Overwrites the local counter, so the next GetNextSessionId continues from the
			// remote's value plus one.
			sessionId = dg.Hdr.SessionId;
		}

		private async Task HandleReceiveQueueAsync(CancellationToken cts)
		{
			try
			{
				var receiver = new ReceiveState();
				while (true)
				{
					// Cancelling the token makes this delay throw OperationCanceledException,
					// which ends the loop.
					if (receiveStreamQueue.IsEmpty)
					{
						await Task.Delay(10, cts)
							.ConfigureAwait(false);
					}
					else if (receiveStreamQueue.TryDequeue(out var stream))
					{
						try
						{
							// Exceptions from parsing or from a DataReceivedHandler subscriber
							// land in the catch below, which discards any partly assembled frame.
							HandleReceiveStream(stream, ref receiver);
						}
						catch (Exception)
						{
							// Drop partial reassembly state and keep the loop running.
							receiver = new ReceiveState();
						}
					}
				}
			}
			catch (OperationCanceledException)
			{
			}
		}

		private void HandleReceiveStream(byte[] stream, ref ReceiveState receiver)
		{
			foreach (var input in receiver.HandleReceived(stream))
			{
				var error = Datagram.StreamToDatagram(input, out var dg);
				// Any parse error ends processing of the remaining frames from this chunk, whether
				// through break or return.
				if ((ushort)error != (ushort)DatagramError.NONE)
				{
					// report broken data
					if (dg == null || dg.Hdr == null || dg.Error == null)
					{
						break;
					}

					if (!dg.IsValidHeader())
					{
						return;
					}

					if (!Datagram.IsValidSessionId(dg.Hdr.SessionId))
					{
						return;
					}

					// A Faulty reply goes out only when the broken frame still has a valid header
					// and session id, so the remote knows which id to resend.
					var faultyMsg = Datagram.CreateFaultyStream(dg.Error, dg.Hdr.SessionId);
					if (faultyMsg == null)
					{
						return;
					}

					SendControlMessage(faultyMsg);
					return;
				}

				var rxEventArgs = new DataReceivedEventArgs();
				switch (dg.Hdr.Cmd)
				{
					case Command.SessionIdSet:
						SetSessionId(dg);

						break;
					case Command.DataSend: // remote send data with valid crc -> return o.k.
						rxEventArgs.Payload = dg.Payload.Payload;
						// The ack is sent before subscribers run, so the remote is acknowledged
						// even if a handler throws.
						byte[] resp = Datagram.CreateAcknowledgeStream(dg.Hdr.SessionId, true);
						SendControlMessage(resp);
						DataReceivedHandler?.Invoke(this, rxEventArgs);

						break;
					case Command.DataAck:
					case Command.DataNack: // no retry required
						// Ack and Nack both end the sender's wait, and Send returns true in either
						// case.
						acknowledgedSessionId = dg.Hdr.SessionId;
						lock (lastSendData)
						{
							if (!lastSendData.ContainsKey(dg.Hdr.SessionId))
							{
								break;
							}

							lastSendData.Remove(dg.Hdr.SessionId);
						}

						break;
					case Command.Faulty: // resend
						// Replays the frame stored under the current sessionId, not an id taken
						// from the Faulty frame.
						Resend();

						break;
					default:
						break;
				}
			}
		}

		public async Task ConnectAsync()
		{
			await connection.ConnectAsync().ConfigureAwait(false);
		}

		#region Dispose

		private bool disposedValue;

		~SerialProtocolHandler()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					try
					{
						// Cancelling stops the receive loop at its next Task.Delay.
						ctsReceiveTask.Cancel();
						ctsReceiveTask.Dispose();
						connection.Dispose();
						ctsReceiveTask.Dispose();
					}
					catch
					{
					}

					// Outside the try, so unsubscribing still happens if disposing the connection
					// throws; the finalizer path only marks the object disposed.
					connection.DataReceivedHandler -= OnDataReceived;
					DataReceivedHandler = null;
				}

				disposedValue = true;
			}
		}

		#endregion Dispose

		/// <summary>
		/// Builds complete frames from arbitrarily split chunks in one 8192-byte buffer; hasStart
		/// is true while a partial frame is held.
		/// </summary>
		private sealed class ReceiveState
		{
			private const int MaxLength = 8192;

			private byte[] buffer;

			private int currentIndex;

			private bool hasStart;

			public ReceiveState()
			{
				ResetBuffer();
			}

			public IEnumerable<byte[]> HandleReceived(byte[] stream)
			{
				if (stream == null)
				{
					throw new ArgumentNullException(nameof(stream));
				}

				if (!hasStart)
				{
					// With nothing buffered, a chunk lacking a start character cannot begin a
					// frame and is discarded.
					if (!SerialProtocolParser.HasStartCharacter(stream))
					{
						return new List<byte[]>();
					}

					// Complete frames are returned directly, and any trailing partial frame is
					// buffered.
					var fullFragmentsList = SerialProtocolParser.Dissect(stream, out _, out var remainingBuffer);
					if (remainingBuffer != null && remainingBuffer.Length > 0)
					{
						HandleCurrentBuffer(remainingBuffer, ref fullFragmentsList);
					}

					return fullFragmentsList;
				}
				else
				{
					if (!SerialProtocolParser.HasStartCharacter(stream))
					{
						// Keeps Array.Copy in HandleCurrentBuffer inside the buffer: with 8000
						// bytes held, a 300-byte chunk gives 8300 and throws, and the receive loop
						// then resets state.
						if (currentIndex + stream.Length > MaxLength)
						{
							throw new InvalidOperationException($"{nameof(ReceiveState)}.{nameof(HandleReceived)}: too much data[Max:{MaxLength} -> New:{currentIndex + stream.Length}]");
						}

						var list = new List<byte[]>();
						HandleCurrentBuffer(stream, ref list);
						return list;
					}

					var fullFragmentsList = SerialProtocolParser.Dissect(stream, out var subFragment, out var remainingBuffer);
					// subFragment continues the frame already buffered.
					if (subFragment != null)
					{
						if (currentIndex + subFragment.Length > MaxLength)
						{
							throw new InvalidOperationException($"{nameof(ReceiveState)}.{nameof(HandleReceived)}: too much data[Max:{MaxLength} -> New:{currentIndex + stream.Length}]");
						}

						HandleCurrentBuffer(subFragment, ref fullFragmentsList);
					}

					if (remainingBuffer != null)
					{
						// If the continuation did not complete the buffered frame, ResetBuffer
						// discards it here before the trailing partial frame starts a fresh
						// buffer.
						ResetBuffer();
						HandleCurrentBuffer(remainingBuffer, ref fullFragmentsList);
					}

					return fullFragmentsList;
				}
			}

			private void ResetBuffer()
			{
				buffer = new byte[MaxLength];
				currentIndex = 0;
				hasStart = false;
			}

			private void HandleCurrentBuffer(byte[] subFragment, ref List<byte[]> fullFragments)
			{
				hasStart = true;
				Array.Copy(subFragment, 0, buffer, currentIndex, subFragment.Length);
				currentIndex += subFragment.Length;

				// Any state other than Junk or Full leaves the bytes buffered to wait for more
				// input.
				switch (Datagram.IsFullSerialProtocolFragment(buffer, currentIndex))
				{
					case Datagram.FragmentState.Junk:
						ResetBuffer();
						break;
					case Datagram.FragmentState.Full:
						// Trimming to currentIndex leaves exactly the frame bytes; ResetBuffer
						// then allocates a new array, so the stored frame is not overwritten.
						Array.Resize(ref buffer, currentIndex);
						// Inserted at the front, ahead of the frames Dissect returned from the
						// same chunk.
						fullFragments.Insert(0, buffer);
						ResetBuffer();
						break;
				}
			}
		}
	}
}
