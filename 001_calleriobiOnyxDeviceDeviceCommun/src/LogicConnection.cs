using callerio.biOnyx.Device.DeviceCommunication.Decorators;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading.Tasks;

namespace callerio.biOnyx.Device.DeviceCommunication
{
    /// <summary>
    /// LogicConnection implements <see cref="ICommunication"/> as
    /// logical connection with payload packets labeled with type.<br/>
    /// each instance of LogicConnection corresponds to exactly one type.
    /// </summary>
    public class LogicConnection : ICommunication, IDisposable
    {
        private readonly ILogger<LogicConnection> logger;
        private readonly HighLevelProtocolSplitter splitter;

        public const int CmdLength = sizeof(LogicChannelType);

        /// <summary>
        /// initializes a new instance of <see cref="LogicConnection"/> with a <see cref="HighLevelProtocolSplitter"/> as input
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="cmd"></param>
        /// <param name="splitter"></param>
        public LogicConnection(ILogger<LogicConnection> logger, LogicChannelType cmd, HighLevelProtocolSplitter splitter)
        {
            // Null arguments are rejected here so later sends and disposal can use the splitter
            // and logger without checks.
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            Cmd = cmd;
            this.splitter = splitter ?? throw new ArgumentNullException(nameof(splitter));
        }

        /// <summary>
        /// Frame is the channel value written as a ushort in the little-endian order BinaryWriter
        /// always uses, followed by the payload bytes unchanged. A null payload throws here.
        /// </summary>
        private byte[] BuildSendBuffer(byte[] data)
        {
            //prepend command in the beginning
            byte[] data2 = new byte[data.Length + sizeof(LogicChannelType)];

            using (var ms = new MemoryStream(data2))
            {
                using (BinaryWriter bw = new(ms))
                {
                    bw.Write((ushort)Cmd);
                    bw.Write(data);
                    bw.Flush();
                }
                // The MemoryStream wraps the fixed array, so ToArray returns a copy of the whole
                // buffer.
                data2 = ms.ToArray();
            }

            return data2;
        }

        /// <summary>
        /// see <see cref="ICommunication.Send(byte[])"/>
        /// </summary>
        /// <remarks>This method is Thread safe.</remarks>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool Send(byte[] data)
        {
            // Any exception from building the frame or from the splitter, including a null
            // payload, is logged and reported as false rather than thrown.
            try
            {
                byte[] data2 = BuildSendBuffer(data);
                return splitter.Send(data2);
            }
            catch (Exception ex)
            {
                logger.LogCritical($"LogicConnection.Send: Channel:[{Cmd}] Exception: {ex}");
                return false;
            }
        }

        /// <summary>
        /// see <see cref="ICommunication.SendAsync(byte[])"/>
        /// </summary>
        /// <remarks>This method is Thread safe.</remarks>
        /// <param name="data"></param>
        /// <returns></returns>
        public async Task<bool> SendAsync(byte[] data)
        {
            // Unlike Send, exceptions here reach the awaiting caller.
            byte[] data2 = BuildSendBuffer(data);
            return await splitter.SendAsync(data2).ConfigureAwait(false);
        }

        /// <summary>
        /// see <see cref="ICommunication.HandleReceived(byte[])"/>
        /// </summary>
        /// <param name="data"></param>
        public void HandleReceived(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                logger.LogError($"LogicConnection.HandleReceived: [Channel:{Cmd} data is null or empty");
            }

            // An empty payload is logged but still raised to subscribers. Only null is dropped.
            if (data != null)
            {
                DataReceivedHandler?.Invoke(this, new() { Payload = data });
            }
        }


        #region properties

        /// <summary>
        /// the CMD in the combined format
        /// </summary>
        public LogicChannelType Cmd { get; }

        #endregion properties

        #region events

        /// <summary>
        /// see <see cref="ICommunication.DataReceivedHandler"/>
        /// </summary>
        public event EventHandler<DataReceivedEventArgs> DataReceivedHandler;

        #endregion events

        /// <summary>
        /// connects the <see cref="splitter"/>
        /// </summary>
        /// <returns></returns>
        public async Task ConnectAsync()
        {
            await splitter.ConnectAsync().ConfigureAwait(false);
            IsConnected = true;
        }

        /// <summary>
        /// True once a <see cref="ConnectAsync"/> has brought the link under this channel up.
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// see <see cref="ICommunication.LogicChannelType"/>: the channel is <see cref="Cmd"/>.
        /// </summary>
        public LogicChannelType LogicChannelType => Cmd;

        #region IDisposable implementation

        bool disposedValue;

        /// <summary>
        /// The splitter is owned by this instance and disposed with it. Clearing the event releases
        /// subscribers. The finalizer path only sets the flag and touches no other objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    splitter.Dispose();
                    DataReceivedHandler = null;
                    IsConnected = false;
                }
                disposedValue = true;
            }
        }

        ///<inheritdoc/>
        ~LogicConnection()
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
