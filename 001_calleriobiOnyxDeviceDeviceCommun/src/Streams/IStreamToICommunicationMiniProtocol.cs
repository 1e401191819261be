using callerio.biOnyx.Device.DeviceCommunication.SerialProtocol;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Device.DeviceCommunication.Streams
{
    /// <summary>
    /// simple packet type protocol for use between bridge implementations of <see cref="ICommunication"/>
    /// and <see cref="IStreamInterface"/> (<see cref="IUsbCdcStream"/> for example):
    /// </summary>
    public class IStreamToICommunicationMiniProtocol : ICommunication, IDisposable
    {
        /// <summary>
        /// Each packet starts with a 4-byte big-endian payload length. For example, a 300-byte
        /// payload gets the header 00 00 01 2C.
        /// </summary>
        const int headerSize = sizeof(int);

        private readonly IStreamInterface stream;

        #region Constructor
        /// <summary>
        /// initializes a new instance on top of the given stream
        /// </summary>
        /// <param name="stream"></param>
        public IStreamToICommunicationMiniProtocol(IStreamInterface stream)
        {
            this.stream = stream;
            // Subscribing here means bytes that arrive before ConnectAsync are buffered too. A
            // null stream throws at this point.
            stream.DataReceivedHandler += Stream_DataReceivedHandler;
        }
        #endregion Constructor

        #region ICommunication Send

        private byte[] BuildSendData(byte[] data)
        {
            var size = (uint)data.Length;
            // GetBytes uses host order, so the value is reversed first on little-endian hosts to
            // put the high byte first on the wire.
            if (BitConverter.IsLittleEndian)
            {
                size = BinaryPrimitives.ReverseEndianness(size);
            }
            var sent = new byte[data.Length + headerSize];
            BitConverter.GetBytes(size).CopyTo(sent, 0);
            // Offset 4 is headerSize.
            data.CopyTo(sent, 4);
            return sent;
        }

        /// <summary>
        /// see <see cref="ICommunication.Send"/>
        /// </summary>
        public bool Send(byte[] data)
        {
            var sent = BuildSendData(data);

            return stream.SendData(sent);
        }

        /// <summary>
        /// see <see cref="ICommunication.SendAsync"/>
        /// </summary>
        public async Task<bool> SendAsync(byte[] data)
        {
            var sent = BuildSendData(data);

            return await stream.SendDataAsync(sent, default(CancellationToken)).ConfigureAwait(false);
        }
        #endregion ICommunication Send

        /// <summary>
        /// see <see cref="ICommunication.DataReceivedHandler"/>
        /// </summary>
        public event EventHandler<DataReceivedEventArgs> DataReceivedHandler;

        #region Receive
        private readonly List<byte> receivedBytes = new List<byte>();

        private void Stream_DataReceivedHandler(object sender, DataReceivedEventArgs e)
        {
            // A single event may carry part of a packet or several packets, so bytes accumulate
            // across events and the loop emits every complete packet found.
            receivedBytes.AddRange(e.Payload);

            //check minimum message size, otherwise we are not done
            while (receivedBytes.Count > headerSize)
            {
                //get size of first packet:                
                var size = BitConverter.ToUInt32(receivedBytes.ToArray(), 0);
                if (BitConverter.IsLittleEndian)
                {
                    size = BinaryPrimitives.ReverseEndianness(size);
                }
                // This bound keeps the int casts below and size + headerSize from overflowing. The
                // whole buffer is discarded because a frame boundary can no longer be found.
                if (size > int.MaxValue - headerSize)
                {
                    //no packet built by BuildSendData can have this size, so the buffered data cannot be framed
                    receivedBytes.Clear();
                    break;
                }
                // Stop and wait for more events until the header and the full payload are
                // buffered.
                if (receivedBytes.Count - headerSize < size)
                {
                    //data packet not fully recieved, so exit
                    break;
                }

                byte[] data = new byte[size];
                receivedBytes.CopyTo((int)headerSize, data, 0, (int)size);

                // Removing the consumed header and payload puts the next packet's header at index
                // 0 for the next pass.
                receivedBytes.RemoveRange(0, (int)size + (int)headerSize);

                // Subscribers run synchronously, before the next buffered packet is parsed.
                DataReceivedHandler?.Invoke(this, new DataReceivedEventArgs() { Payload = data });
            }
        }
        #endregion Receive

        #region connect
        /// <summary>
        /// connects the <see cref="stream"/>
        /// </summary>
        /// <returns></returns>
        public async Task ConnectAsync()
        {
            await stream.ConnectAsync().ConfigureAwait(false);
        }
        #endregion

        #region IDisposable implementation

        private bool disposedValue;

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Unsubscribing before disposing the stream keeps late stream events from
                    // reaching this instance.
                    stream.DataReceivedHandler -= Stream_DataReceivedHandler;
                    stream.Dispose();
                    DataReceivedHandler = null;
                }
                disposedValue = true;
            }
        }

        ///<inheritdoc/>
        ~IStreamToICommunicationMiniProtocol()
        {
            Dispose(false);
        }

        ///<inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable implementation
    }
}
