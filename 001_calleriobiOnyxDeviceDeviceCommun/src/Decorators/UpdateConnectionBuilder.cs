using callerio.biOnyx.Device.DeviceCommunication.Clients;
using Microsoft.Extensions.Logging;
using System;

namespace callerio.biOnyx.Device.DeviceCommunication.Decorators
{
    /// <summary>
    /// Uses the update RPC channel instead of the standard one.
    /// </summary>
    public class UpdateConnectionBuilder : StandardConnectionBuilder
    {
        private readonly ILoggerFactory loggerFactory;

        public UpdateConnectionBuilder(ICommunication connection, ILoggerFactory loggerFactory) :
            base(connection, loggerFactory)
        {
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        public override HighLevelProtocolSplitter AddProtocolSplitter()
        {
            CheckCreateConnectionFirst();

            Splitter = new HighLevelProtocolSplitter(DecoratedConnection, loggerFactory);
            return Splitter;
        }

        public override IJsonRpcChannelClient CreateJsonRpcChannel()
        {
            CheckCreateConnectionFirst();
            CheckAddSplitterBeforeRpcClient();

            var logicConnection = new LogicConnection(loggerFactory.CreateLogger<LogicConnection>(),
                LogicChannelType.JsonRpcUpdateV1, Splitter);

            // Returns null if an update channel is already registered.
            if (!Splitter.RegisterLogicConnection(logicConnection))
            {
                logicConnection.Dispose();
                return null;
            }

            JsonRpcChannelClient = new JsonRpcChannelClient(loggerFactory, logicConnection, true);
            return JsonRpcChannelClient;
        }
    }
}
