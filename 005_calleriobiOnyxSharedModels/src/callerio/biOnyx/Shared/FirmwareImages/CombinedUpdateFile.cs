using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Shared.FirmwareImages
{
    /// <summary>
    /// A combined firmware update file: a header the device checks before accepting the update, the
    /// update version, and the images after the header.
    /// </summary>
    public class CombinedUpdateFile
    {
        public CombinedUpdateFile(ReadOnlyMemory<byte> header, Version updateVersion, long length)
        {
            Header = header;
            UpdateVersion = updateVersion;
            Length = length;
        }

        /// <summary>
        /// The header bytes, as sent to the device when an update starts.
        /// </summary>
        public ReadOnlyMemory<byte> Header { get; }

        public Version UpdateVersion { get; }

        /// <summary>
        /// Length of the whole file in bytes.
        /// </summary>
        public long Length { get; }
    }

    /// <summary>
    /// Reads version 2 combined update files. Layout (big-endian): the magic "CUF2" (4 bytes), the
    /// header length (2 bytes, counted from the start of the file and at least 12), the update
    /// version as major, minor and build (2 bytes each), and the rest of the header.
    /// </summary>
    public class CombinedUpdateFileReaderV2
    {
        public const string Magic = "CUF2";
        private const int MinimalHeaderLength = 12;

        public async Task<CombinedUpdateFile> ReadAsync(Stream stream, CancellationToken token = default)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            var fixedPart = new byte[MinimalHeaderLength];
            await ReadExactlyAsync(stream, fixedPart, token).ConfigureAwait(false);

            if (Encoding.ASCII.GetString(fixedPart, 0, 4) != Magic)
            {
                throw new InvalidDataException("The file is no combined update file (version 2).");
            }

            int headerLength = BinaryPrimitives.ReadUInt16BigEndian(fixedPart.AsSpan(4, 2));
            if (headerLength < MinimalHeaderLength)
            {
                throw new InvalidDataException($"The header length {headerLength} is too short.");
            }

            var version = new Version(
                BinaryPrimitives.ReadUInt16BigEndian(fixedPart.AsSpan(6, 2)),
                BinaryPrimitives.ReadUInt16BigEndian(fixedPart.AsSpan(8, 2)),
                BinaryPrimitives.ReadUInt16BigEndian(fixedPart.AsSpan(10, 2)));

            var header = new byte[headerLength];
            Array.Copy(fixedPart, header, MinimalHeaderLength);
            if (headerLength > MinimalHeaderLength)
            {
                await ReadExactlyAsync(stream, header.AsMemory(MinimalHeaderLength), token).ConfigureAwait(false);
            }

            long length = stream.CanSeek ? stream.Length : headerLength;
            return new CombinedUpdateFile(header, version, length);
        }

        private static async Task ReadExactlyAsync(Stream stream, Memory<byte> buffer, CancellationToken token)
        {
            int total = 0;
            while (total < buffer.Length)
            {
                int read = await stream.ReadAsync(buffer.Slice(total), token).ConfigureAwait(false);
                if (read == 0)
                {
                    throw new EndOfStreamException("The combined update file ends inside its header.");
                }

                total += read;
            }
        }
    }
}
