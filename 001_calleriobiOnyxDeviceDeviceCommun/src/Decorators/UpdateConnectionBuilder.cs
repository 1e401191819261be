/*
 * A builder for update connections that starts from an existing ICommunication and binds its
 * JSON-RPC client to the JsonRpcUpdateV1 channel instead of the standard one. It keeps its own
 * copy of the logger factory, because the base class field is private.
 */
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using Microsoft.Extensions.Logging;
using System;

namespace callerio.biOnyx.Device.DeviceCommunication.Decorators
{
    public class UpdateConnectionBuilder : StandardConnectionBuilder
    {
        private readonly ILoggerFactory loggerFactory;

        public UpdateConnectionBuilder(ICommunication connection, ILoggerFactory loggerFactory) :
            base(connection, loggerFactory)
        {
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        /// <summary>
        /// Same steps as the base method, using this class's logger factory.
        /// </summary>
        public override HighLevelProtocolSplitter AddProtocolSplitter()
        {
            CheckCreateConnectionFirst();

            Splitter = new HighLevelProtocolSplitter(DecoratedConnection, loggerFactory);
            return Splitter;
        }

        /// <summary>
        /// Unlike the base method, it never reuses a registered connection and checks the splitter
        /// explicitly. The CreateJsonRpcChannel(bool) overload is not overridden, so it still opens
        /// the standard JsonRpcToSlaveServer channel.
        /// </summary>
        public override IJsonRpcChannelClient CreateJsonRpcChannel()
        {
            CheckCreateConnectionFirst();
            CheckAddSplitterBeforeRpcClient();

            var logicConnection = new LogicConnection(loggerFactory.CreateLogger<LogicConnection>(),
                LogicChannelType.JsonRpcUpdateV1, Splitter);

            // Returns null if an update channel is already registered. The rejected connection is
            // not disposed: disposing it would dispose the splitter it shares with the channel.
            if (Splitter.GetLogicConnection(LogicChannelType.JsonRpcUpdateV1) != null ||
                !Splitter.RegisterLogicConnection(logicConnection))
            {
                return null;
            }

            // Passes true for useSemaphore.
            JsonRpcChannelClient = new JsonRpcChannelClient(loggerFactory, logicConnection, true);
            return JsonRpcChannelClient;
        }
    }
}
