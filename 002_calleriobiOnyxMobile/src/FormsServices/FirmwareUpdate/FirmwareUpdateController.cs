/*
 * Runs a device firmware update over BLE in three stages, which the caller invokes separately:
 * transfer, authorize and restart. The transfer stage reads a combined update file from the
 * supplied stream and connects a JSON-RPC client and a raw data client on a logic channel chosen
 * by the device position. It then either starts a fresh transfer or resumes one whose update
 * version matches the device's. Next it repeatedly asks the device for a bitmap of missing chunks
 * and resends them, and finally polls until the device reports WaitingAuthorize. Authorization
 * needs the update file parsed by an earlier transfer on the same instance, while restart needs
 * neither the stream nor the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication;
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.AuthorizeUpdate;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetLocalModeUpdateState;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetMissingChunks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.RestartDevice;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.StartLocalUpdate;
using callerio.biOnyx.Mobile.Core;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan;
using callerio.biOnyx.Mobile.Core.Exceptions;
using callerio.biOnyx.Mobile.Core.Events;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.FirmwareImages;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Shiny.BluetoothLE;

namespace callerio.biOnyx.Mobile.FormsServices.FirmwareUpdate
{
    public class FirmwareUpdateController
    {
        private const string Tag = nameof(FirmwareUpdateController);
        /// <summary>
        /// Chunk size requested from the device when a fresh transfer starts; all sending uses the
        /// ChunkSize the device returns, not this value directly.
        /// </summary>
        private const int DefautChunkSize = 12288;
        private const int WaitForAuthorizeDelay = 5000; // in milleseconds
        /// <summary>
        /// 60 polls with a 5000 ms delay each give at least 300 seconds of waiting before the
        /// transfer gives up.
        /// </summary>
        private const int WaitForAuthorizeRetries = 60; // 5 min with WaitForAuthorizeDelay of 5000

        private readonly ILogger<FirmwareUpdateController> logger;
        private readonly IDeviceConnection deviceConnection;
        /// <summary>
        /// Null when the constructor without a stream is used; TransferFirmwareUpdateAsync and
        /// SendOneChunkAsync throw BleUpdateException in that case.
        /// </summary>
        private readonly Stream stream;
        private readonly BleFirmwareUpdateProperties firmwareUpdateProperties;

        /// <summary>
        /// Counts down per chunk sent in the initial pass and per bitmap bit visited in a
        /// missing-chunk pass; UpdateProgress publishes only while it is above zero.
        /// </summary>
        private int numberOfRemainingCunks;
        private int numberOfCunks;
        /// <summary>
        /// Highest percentage published so far; events fire only when a new value exceeds it, and
        /// InitProgressCalculation resets it so each pass reports from zero again.
        /// </summary>
        private int percentCompleteOld = 0;
        private IJsonRpcChannelClient jsonRpcChannelClient;
        private Client rawUpdateClient;
        /// <summary>
        /// File range and chunk size that drive both the initial pass and the missing-chunk passes;
        /// it stays an empty instance until a transfer starts or resumes.
        /// </summary>
        private StartLocalUpdateResult localUpdateState;
        /// <summary>
        /// Assigned only by TransferFirmwareUpdateAsync; AuthorizeFirmwareUpdateAsync throws while
        /// it is still null, so it must follow a transfer on the same instance.
        /// </summary>
        private CombinedUpdateFile combinedUpdateFile;

        public FirmwareUpdateController(
            BleFirmwareUpdateProperties firmwareUpdateProperties,
            IDeviceConnection deviceConnection,
            Stream stream,
            ILoggerFactory loggerFactory
        ) : this(firmwareUpdateProperties, deviceConnection, loggerFactory)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
            // Rewinds the stream so the update file reader parses it from the start, whatever its
            // position on arrival.
            stream.Position = 0;
        }


        /// <summary>
        /// Builds a controller without a stream, which is enough for restart and authorization
        /// calls but not for transfer.
        /// </summary>
        public FirmwareUpdateController(
            BleFirmwareUpdateProperties firmwareUpdateProperties,
            IDeviceConnection deviceConnection,
            ILoggerFactory loggerFactory
        )
        {
            logger = loggerFactory.CreateLogger<FirmwareUpdateController>();
            this.firmwareUpdateProperties =
                firmwareUpdateProperties ?? throw new ArgumentNullException(nameof(firmwareUpdateProperties));
            this.deviceConnection = deviceConnection ?? throw new ArgumentNullException(nameof(deviceConnection));

            localUpdateState = new StartLocalUpdateResult();
        }

        public async Task<UpdateState> TransferFirmwareUpdateAsync(IEventAggregator eventAggregator,
            CancellationToken token = default)
        {
            var continueUpdate = false;
            var missingChunksFound = true;
            var reader = new CombinedUpdateFileReaderV2();

            if (stream == null)
            {
                throw new BleUpdateException(
                    $"{Tag}.{nameof(TransferFirmwareUpdateAsync)} stream must not be null, called wrong ctor? (restart instead of authorize)");
            }

            // Reading leaves the stream at an arbitrary position; this does not matter, because
            // each chunk send sets Position explicitly before reading.
            combinedUpdateFile = await reader.ReadAsync(stream, token).ConfigureAwait(true);

            // The clients are replaced on every call, so each public stage works on a fresh
            // connection for the update channel.
            await BuildUpConnectionAsync(token).ConfigureAwait(false);
            if (jsonRpcChannelClient == null || rawUpdateClient == null)
            {
                throw new BleUpdateException(
                    $"{Tag}.{nameof(TransferFirmwareUpdateAsync)} Unable build up the update communication clients");
            }

            var state = await jsonRpcChannelClient.GetLocalUpdateStateAsync(token).ConfigureAwait(false);
            if (state == null)
            {
                throw new BleUpdateException(
                    $"{Tag}.{nameof(TransferFirmwareUpdateAsync)} {nameof(IJsonRpcChannelClient.GetLocalUpdateStateAsync)} returned null");
            }

            // Only these three in-progress states can be resumed, and only when the device's
            // update version matches the file's; any other state leads to a fresh start.
            switch (state.State)
            {
                case UpdateState.TransferringNoProgress:
                case UpdateState.Transferring:
                case UpdateState.WaitingAuthorize:
                    continueUpdate = CheckProcessingUpdate(state, combinedUpdateFile);
                    break;
            }

            if (!continueUpdate)
            {
                // The file header goes to the device Base64-encoded; the reply supplies
                // FromFilePos, ToFilePos and ChunkSize for every chunk sent afterwards.
                localUpdateState = await jsonRpcChannelClient.StartLocalUpdateAsync(
                    Convert.ToBase64String(combinedUpdateFile.Header.ToArray()),
                    combinedUpdateFile.UpdateVersion,
                    DefautChunkSize,
                    token).ConfigureAwait(true);

                await DoInitialFirmwareImageTransmissionAsync(localUpdateState, eventAggregator, token).ConfigureAwait(false);
            }
            else if (state.State == UpdateState.Transferring || state.State == UpdateState.WaitingAuthorize)
            {
                missingChunksFound = false;
            }
            else if (state.State == UpdateState.TransferringNoProgress)
            {
                // A stalled transfer of the same version is resumed with the range and chunk size
                // the device reports, and the missing-chunk loop then resends whatever the device
                // still lacks.
                localUpdateState = new StartLocalUpdateResult()
                {
                    ChunkSize = state.ChunkSize,
                    FromFilePos = state.FromFilePos,
                    ToFilePos = state.ToFilePos
                };
            }

            // After a fresh or stalled transfer, at least one missing-chunk query is made; the
            // loop ends once a query finds no missing chunk inside the file range, waiting one
            // second before each query.
            while(missingChunksFound)
            {
                await Task.Delay(1000, token).ConfigureAwait(false);
                missingChunksFound = await SendMissingChunksAsync(localUpdateState, eventAggregator, token).ConfigureAwait(false);
            }

            // The device gets up to WaitForAuthorizeRetries polls to reach WaitingAuthorize;
            // returning that state signals the caller to authorize next.
            for (var i = 0; i < WaitForAuthorizeRetries; i++)
            {
                token.ThrowIfCancellationRequested();
                await Task.Delay(WaitForAuthorizeDelay, token).ConfigureAwait(false);
                var result = await jsonRpcChannelClient.GetLocalUpdateStateAsync(token).ConfigureAwait(false);
                if (result.State == UpdateState.WaitingAuthorize)
                {
                    return UpdateState.WaitingAuthorize;
                }
            }

            throw new BleUpdateException($"{Tag}.{nameof(TransferFirmwareUpdateAsync)} Firmware Update does not switch in WaitingAuthorize state");
        }

        /// <summary>
        /// Authorize Firmware Update Async
        /// 
        /// Authorize the BiOnyx to continue with firmware update execution.
        /// </summary>
        /// <param name="token">Cancellation Token</param>
        public async Task<UpdateState> AuthorizeFirmwareUpdateAsync(CancellationToken token = default)
        {
            await BuildUpConnectionAsync(token).ConfigureAwait(false);
            if (jsonRpcChannelClient == null || rawUpdateClient == null || combinedUpdateFile == null)
            {
                throw new BleUpdateException(
                    $"{Tag}.{nameof(TransferFirmwareUpdateAsync)} Unable build up the Update communication clients");
            }

            var state = await jsonRpcChannelClient.GetLocalUpdateStateAsync(token).ConfigureAwait(false);
            if (state == null)
            {
                throw new BleUpdateException(
                    $"{Tag}.{nameof(TransferFirmwareUpdateAsync)} {nameof(IJsonRpcChannelClient.GetLocalUpdateStateAsync)} returned null");
            }

            // Authorization is sent only in WaitingAuthorize, carrying the file's update version
            // as a string; in any other state nothing is sent and the device's state is returned
            // unchanged.
            if (state.State == UpdateState.WaitingAuthorize)
            {
                var args = new AuthorizeUpdateArgs {UpVers = combinedUpdateFile.UpdateVersion.ToString()};
                logger.LogInformation($"{Tag}.{nameof(AuthorizeFirmwareUpdateAsync)} Authorizing device {firmwareUpdateProperties.ProductionSerial}");
                // A true reply maps to AskRestart, which is the state RestartDeviceAsync expects;
                // false maps to Error.
                return await jsonRpcChannelClient.AuthorizeUpdateAsync(args, token).ConfigureAwait(false)
                    ? UpdateState.AskRestart
                    : UpdateState.Error;
            }

            return state.State;
        }

        /// <summary>
        /// Restart Device Async
        ///
        /// Restarting the device after Authorization
        /// </summary>
        /// <param name="token">Cancellation Token</param>
        public async Task<UpdateState> RestartDeviceAsync(CancellationToken token = default)
        {
            await BuildUpConnectionAsync(token).ConfigureAwait(false);
            if (jsonRpcChannelClient == null || rawUpdateClient == null)
            {
                throw new BleUpdateException(
                    $"{Tag}.{nameof(TransferFirmwareUpdateAsync)} Unable build up the Update communication clients");
            }

            var state = await jsonRpcChannelClient.GetLocalUpdateStateAsync(token).ConfigureAwait(false);
            if (state == null)
            {
                throw new BleUpdateException(
                    $"{Tag}.{nameof(TransferFirmwareUpdateAsync)} {nameof(IJsonRpcChannelClient.GetLocalUpdateStateAsync)} returned null");
            }

            // The restart command is sent only when the device reports AskRestart, and it is
            // identified by its production serial; success returns AskRestart again, and false
            // returns Error.
            if (state.State == UpdateState.AskRestart)
            {
                var id = firmwareUpdateProperties.ProductionSerial;
                logger.LogInformation($"{Tag}.{nameof(RestartDeviceAsync)} Restarting device {id}");
                return await jsonRpcChannelClient.RestartDeviceAsync(id, null, token).ConfigureAwait(false)
                    ? UpdateState.AskRestart
                    : UpdateState.Error;
            }

            return state.State;
        }

        #region Private Methods

        /// <summary>
        /// A running update counts as the same one only by update version; range and chunk size are
        /// not compared here.
        /// </summary>
        private bool CheckProcessingUpdate(GetLocalModeUpdateStateResult result,
            CombinedUpdateFile combinedUpdateFile)
        {
            return result.UpdateVersion == combinedUpdateFile.UpdateVersion;
        }

        /// <summary>
        /// Positions 0, 1 and 2 map to UpdateLc2, UpdateLc3 and UpdateLc4; any other position
        /// throws before a connection is attempted.
        /// </summary>
        private LogicChannelType PositionToLogicChannelType(int position)
        {
            switch (position)
            {
                case 0:
                    return LogicChannelType.UpdateLc2;
                case 1:
                    return LogicChannelType.UpdateLc3;
                case 2:
                    return LogicChannelType.UpdateLc4;
                default:
                    throw new NotImplementedException($"There is no channel implementation for postion {position}");
            }
        }

        private async Task BuildUpConnectionAsync(CancellationToken token = default)
        {
            var logicChannelType = PositionToLogicChannelType(firmwareUpdateProperties.Position);
            (jsonRpcChannelClient, rawUpdateClient) =
                await deviceConnection.ConnectForUpdateAsync(logicChannelType, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends every chunk in order, numbered from 0 at FromFilePos. For example, with
        /// FromFilePos 0, ToFilePos 30000 and ChunkSize 12288, chunks 0, 1 and 2 start at 0, 12288
        /// and 24576, and the last carries 5424 bytes.
        /// </summary>
        private async Task DoInitialFirmwareImageTransmissionAsync(StartLocalUpdateResult resultStart,
            IEventAggregator eventAggregator, CancellationToken token = default)
        {
            InitProgressCalculation(resultStart);

            var currentPos = resultStart.FromFilePos;
            short chunkNumber = 0;

            while (currentPos < resultStart.ToFilePos)
            {
                token.ThrowIfCancellationRequested();

                await SendOneChunkAsync(resultStart, chunkNumber, currentPos, token).ConfigureAwait(false);
                UpdateProgress(eventAggregator, chunkNumber);

                currentPos += resultStart.ChunkSize;
                chunkNumber++;
                numberOfRemainingCunks--;
            }
        }

        private void InitProgressCalculation(StartLocalUpdateResult resultStart)
        {
            // Berechnung nur sinnvoll wenn die ChunkSize > 0  ist.
            // Darf aber eigentlich niemals 0 sein, da die Chunks sonst niemals an den
            // Client gesendet werden können  (auch wenn die ChunkSize auf 0 gesetzt wird)
            if (resultStart.ChunkSize > 0)
            {
                // Example: (30000 - 0) / 12288 + 1 = 2 + 1 = 3. With a ChunkSize of zero both
                // counters keep their previous values.
                numberOfRemainingCunks = (resultStart.ToFilePos - resultStart.FromFilePos) / resultStart.ChunkSize + 1;
                numberOfCunks = numberOfRemainingCunks;
            }
            percentCompleteOld = 0;
        }

        private void UpdateProgress(IEventAggregator eventAggregator, int chunkNumber)
        {
            // Chunk 0 never publishes, so the first event comes with chunk 1.
            if (numberOfRemainingCunks > 0 && chunkNumber > 0 && numberOfCunks > 0)
            {
                // With 3 chunks, chunk 1 gives round(100 / 3) = 33 and chunk 2 gives round(200 /
                // 3) = 67.
                var percentComplete = (int)(Math.Round((double)(100 * chunkNumber) / numberOfCunks));
                if (percentComplete > percentCompleteOld)
                {
                    eventAggregator.GetEvent<UpdateProgressEvent>().Publish(percentComplete);
                    percentCompleteOld = percentComplete;
                }
            }
        }

        /// <summary>
        /// Returns the number of file bytes read, which the callers ignore; each packet is a
        /// two-byte chunk number followed by the chunk's bytes.
        /// </summary>
        private async Task<int> SendOneChunkAsync(StartLocalUpdateResult resultStart, short chunkNumber, int currentPos,
            CancellationToken token = default)
        {
            if (rawUpdateClient == null)
            {
                throw new BleUpdateException(
                    $"{Tag}.{nameof(TransferFirmwareUpdateAsync)} Unable build up the Update communication clients");
            }

            CheckBleConnection();

            var bytesToRead = resultStart.ChunkSize;
            byte[] data;

            // A full chunk fits when at least ChunkSize bytes remain; otherwise only the tail is
            // sent. For example, at 24576 with ToFilePos 30000 it reads 5424 bytes into a
            // 5426-byte array.
            if (resultStart.ChunkSize <= resultStart.ToFilePos - currentPos)
            {
                data = new byte[resultStart.ChunkSize + sizeof(short)];
            }
            else
            {
                bytesToRead = resultStart.ToFilePos - currentPos;
                data = new byte[bytesToRead + sizeof(short)];
            }


            // insert the chunk number at the beginning of the array
            var chunkNumberBytes = BitConverter.GetBytes(chunkNumber);

            // Reverses BitConverter's byte order, which puts the high byte first on little-endian
            // hosts.
            Array.Reverse(chunkNumberBytes);
            Array.Copy(chunkNumberBytes, data, sizeof(short));

            if (stream == null)
            {
                throw new BleUpdateException(
                    $"{Tag}.{nameof(SendOneChunkAsync)} stream must not be null, called wrong ctor? (restart instead of authorize)");
            }

            // Seeking for each chunk lets the missing-chunk pass send chunks in any order.
            stream.Position = currentPos;
            // A single read fills the array after the two number bytes; a read that returns fewer
            // bytes than requested throws FormatException and is not retried.
            var read = await stream.ReadAsync(data.AsMemory(2, (int)bytesToRead), token).ConfigureAwait(false);
            if (read != bytesToRead)
            {
                throw new FormatException(
                    $"Expected {bytesToRead} bytes but the stream contained only {read} bytes.");
            }

            // The send is not given the cancellation token, so cancellation takes effect only
            // between chunks.
            await rawUpdateClient.SendAsync(data).ConfigureAwait(false);
            return read;
        }

        private async Task<bool> SendMissingChunksAsync(StartLocalUpdateResult resultStart,
            IEventAggregator eventAggregator, CancellationToken token = default)
        {
            if (jsonRpcChannelClient == null)
            {
                throw new BleUpdateException(
                    $"{Tag}.{nameof(TransferFirmwareUpdateAsync)} Unable build up the Update communication clients");
            }

            InitProgressCalculation(resultStart);

            var missingChunksFound = false;

            var result = await jsonRpcChannelClient.GetMissingChunksAsync(token).ConfigureAwait(false);
            // The device reports missing chunks as a Base64 bitmap. Bits expand most-significant
            // first, so bit i stands for chunk i; a first byte of 0xA0 marks chunks 0 and 2 as
            // missing.
            var missingChunks = Convert.FromBase64String(result.MissingChunks);
            var bits = missingChunks.SelectMany(GetBits).ToArray();

            for (short i = 0; i < bits.Length; i++)
            {
                if (bits[i]) // chunk with number "i" is missing
                {
                    // Converts the chunk index to a file offset; a bit that points at or past
                    // ToFilePos, such as padding in the last byte, ends the scan.
                    var currentPos = resultStart.FromFilePos + (i * resultStart.ChunkSize);
                    if (currentPos >= resultStart.ToFilePos)
                    {
                        break;
                    }

                    token.ThrowIfCancellationRequested();

                    await SendOneChunkAsync(resultStart, i, currentPos, token).ConfigureAwait(false);
                    UpdateProgress(eventAggregator, i);

                    missingChunksFound = true;
                }

                // Decremented for every bit visited, whether or not its chunk was missing.
                numberOfRemainingCunks--;
            }

            return missingChunksFound;
        }

        private void CheckBleConnection()
        {
            // Checked before every chunk, so a lost BLE link aborts the transfer with
            // NoBleConnectException rather than failing inside the send.
            if (!deviceConnection.Peripheral.IsConnected())
            {
                logger.LogError($"{Tag}.{nameof(TransferFirmwareUpdateAsync)} BLE Connection has been lost during BLE Firmware Update");
                throw new NoBleConnectException(
                    $"{Tag}.{nameof(TransferFirmwareUpdateAsync)} BLE Connection has been lost during BLE Firmware Update");
            }
        }

        /// <summary>
        /// Yields the eight bits from most to least significant; multiplying by 2 shifts left and
        /// the byte drops the overflowing high bit, so 0xA0 yields true, false, true, then five
        /// false values.
        /// </summary>
        private IEnumerable<bool> GetBits(byte b)
        {
            for (var i = 0; i < 8; i++)
            {
                yield return (b & 0x80) != 0;
                b *= 2;
            }
        }
        #endregion
    }
}
