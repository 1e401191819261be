/*
 * Adds a protocol version header to each outgoing message and checks and removes it on incoming
 * ones, as one layer over the next ICommunication. The header comes from a ProtocolVersionHeader
 * built once from the version number and the partitioning, compression and authentication flags.
 * Sending puts it in front of the data in a single buffer.
 */
using callerio.biOnyx.Device.DeviceCommunication.Utils;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace callerio.biOnyx.Device.DeviceCommunication.Decorators
{
    public class ProtocolVersion : AbstractDecorator
    {
        private readonly ProtocolVersionHeader protocolVersionHeader;

        private readonly ILogger<ProtocolVersion> logger;

        /// <summary>
        /// Cloud variant, with all three feature flags false.
        /// </summary>
        public static ProtocolVersion CreateProtocolVersion4Cloud(
            ICommunication connection,
            int receivedVersion,
            ILogger<ProtocolVersion> logger)
        {
            return new ProtocolVersion(
                connection,
                receivedVersion,
                false,
                false,
                false,
                logger);
        }

        /// <summary>
        /// BLE variant, with partitioning and compression set and authentication not set;
        /// StandardConnectionBuilder.AddVersion uses this one.
        /// </summary>
        public static ProtocolVersion CreateProtocolVersion4Ble(
            ICommunication connection,
            int receivedVersion,
            ILogger<ProtocolVersion> logger)
        {
            return new ProtocolVersion(
                connection,
                receivedVersion,
                true,
                true,
                false,
                logger);
        }

        public ProtocolVersion(
            ICommunication connection,
            int receivedVersion,
            bool partitioning,
            bool compression,
            bool authentication,
            ILogger<ProtocolVersion> logger) : base(connection)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            protocolVersionHeader =
                new ProtocolVersionHeader(receivedVersion, partitioning, compression, authentication);
        }

        /// <summary>
        /// Returns the payload after a valid header, or null when no header can be read or the
        /// header is invalid.
        /// </summary>
        public override byte[] ProcessReceivedData(byte[] data)
        {
            var headerBytes = protocolVersionHeader.GetHeaderFromStream(data);
            if (headerBytes == null)
            {
                logger.LogError("ProtocolVersion.ProcessReceivedData: ProtocolVersionHeader is null -> return:null");
                return null;
            }

            if (protocolVersionHeader.IsHeaderValid(headerBytes))
            {
                if (data == null)
                {
                    throw new ArgumentNullException(nameof(data));
                }

                // Removes a fixed four bytes whatever length GetCreatedHeader uses on the send
                // side; a four-byte message gives an empty payload.
                var buffer = new byte[data.Length - 4];

                Array.Copy(data, 4, buffer, 0, data.Length - 4);
                return buffer;
            }

            logger.LogError("ProtocolVersion.ProcessReceivedData: ProtocolVersionHeader is not valid -> return:null");
            return null;
        }

        /// <summary>
        /// This is an iterator, so the header is fetched and the null check runs only once the
        /// result is enumerated. It yields exactly one buffer, with the header first.
        /// </summary>
        public override IEnumerable<byte[]> ProcessSendData(byte[] data)
        {
            var header = protocolVersionHeader.GetCreatedHeader();

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // create new buffer for data and header
            var buffer = new byte[header.Length + data.Length];

            Array.Copy(header, buffer, header.Length);
            Array.Copy(data, 0, buffer, header.Length, data.Length);

            // enqueue data with header
            yield return buffer;
        }
    }
}
