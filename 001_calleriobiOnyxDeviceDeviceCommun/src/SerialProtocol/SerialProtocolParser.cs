using System;
using System.Collections.Generic;

namespace callerio.biOnyx.Device.DeviceCommunication.SerialProtocol
{
    /// <summary>
    /// Serial protocol parser.
    /// </summary>
    public static class SerialProtocolParser
    {
        /// <summary>
        /// Start character of the Serial Protocol.
        /// </summary>
        public const byte StartCharacter = 0x23; /* '#' */

        /// <summary>
        /// Escape character of the Serial Protocol.
        /// </summary>
        private const byte EscapeCharacter = 0x3c; /* '<' */

        /// <summary>
        /// Escaped XOR value of the Serial Protocol.
        /// </summary>
        private const byte EscapeXorValue = 0x20;

        /// <summary>
        /// Escapes the data according to the Serial Protocol.
        /// </summary>
        /// <returns>The escaped.</returns>
        /// <param name="data">Data.</param>
        public static byte[] Escape(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (data.Length == 0)
            {
                // An empty input throws rather than returning an empty array. CreateSendDataStream
                // avoids this by rejecting empty payloads itself.
                throw new ArgumentException("SerialProtocol.Escape: input length is 0");
            }

            int length = data.Length;

            /* Worst Case: Each byte has to be escaped. */
            byte[] escaped = new byte[length * 2];

            /* Position inside of the escaped buffer */
            int cur = 0;
            int escCnt = 0;

            for (int i = 0; i < length; i++)
            {
                byte cur_byte = data[i];

                /* StartByte can only be used at the first position, otherwise it has to be escaped */
                if (i == 0 && cur_byte == StartCharacter)
                {
                    // Only the leading '#' stays raw. This lets a receiver find frame starts by
                    // searching for 0x23.
                    escaped[cur++] = cur_byte;
                }
                else if (cur_byte == StartCharacter || cur_byte == EscapeCharacter)
                {
                    /* Char '#' to '<s', '<' to '<<' */
                    escaped[cur++] = EscapeCharacter;
                    // XOR with 0x20 turns 0x23 into 0x03 and 0x3C into 0x1C. Neither result is a
                    // special byte, so the escape never produces one.
                    escaped[cur++] = (byte)(cur_byte ^ EscapeXorValue);
                    escCnt++;
                }
                else
                {
                    escaped[cur++] = cur_byte;
                }
            }

            /* Valid Escaping check: Count of escaped + original bytes equals length of escaped buffer */
            if (length + escCnt != cur)
            {
                // This check always passes, because each escape adds exactly one extra byte.
                return null;
            }

            // The buffer is trimmed from the worst-case size (twice the input) to the bytes
            // actually written.
            Array.Resize(ref escaped, cur);

            return escaped;
        }

        /// <summary>
        /// Unescapes the reversed escaped data and returns the count of reversed escaped bytes.
        /// </summary>
        /// <returns>The unescaped.</returns>
        /// <param name="data">Escaped Serial Protocol data.</param>
        /// <param name="escapedCount">Escaped count.</param>
        public static byte[] Unescape(byte[] data, out int escapedCount)
        {
            escapedCount = 0;

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (data.Length == 0)
            {
                throw new ArgumentException("SerialProtocol.Unescape: input length is 0");
            }

            /* No escaped characters found, only Start character is in the stream or it is malformed */
            int start = 0;
            // The leading start character is not an escape byte, so it is copied through
            // unchanged.
            int idx = Array.IndexOf(data, EscapeCharacter, start);
            if (idx == -1)
            {
                // The same array instance is returned, not a copy. Callers that modify the result
                // also modify the input.
                return data;
            }

            /* Unescaped Count + Escape Char count + Escaped count == Datagram length */
            int unescapedCount = 0;

            byte[] unescaped = new byte[data.Length];

            /* Current position in unescaped buffer */
            int curPos = 0;
            int tmpPos = start;
            bool escaped = false;

            // Each escape sequence is two input bytes that produce one output byte. For example, 5
            // bytes with one pair unescape to 4 bytes.
            while (idx != -1)
            {
                /* Copy to unescaped buffer first */
                int length = idx - tmpPos;
                if (length >= 0)
                {
                    /* Copy Unescaped part from data to unescaped buffer */
                    Array.Copy(data, tmpPos, unescaped, curPos, length);

                    curPos += length;
                    unescapedCount += length;
                }

                /* Move on first escape char */
                tmpPos = idx + 1;

                /* Escape Character found at the last place, this part will be at the next receive */
                if (tmpPos >= data.Length)
                {
                    // A trailing escape byte with no partner is counted but not written. The
                    // output is cut at curPos and the length check below is skipped.
                    ++escapedCount;
                    escaped = true;

                    break;
                }

                // The byte after the escape byte is XORed back without checking that it is one of
                // the two valid escaped values. Any byte is accepted.
                unescaped[curPos] = (byte)(data[tmpPos] ^ EscapeXorValue);
                ++escapedCount;
                tmpPos++;
                curPos++;

                /* Next position */
                idx = Array.IndexOf(data, EscapeCharacter, tmpPos);
            }

            if (data.Length - tmpPos > 0)
            {
                /* Copy Unescaped part from data to unescaped buffer */
                Array.Copy(data, tmpPos, unescaped, curPos, data.Length - tmpPos);
                unescapedCount += data.Length - tmpPos;
            }

            if (escaped)
            {
                Array.Resize(ref unescaped, curPos);
                return unescaped;
            }

           
            // This identity always holds on the non-truncated path. The throw acts as a guard, and
            // callers map it to a parse error or to junk.
            if ((escapedCount * 2 + unescapedCount) != data.Length)
            {
                throw new InvalidOperationException(
                                                    string.Format("SerialProtocol.Unescape: invalid lengths: " +
                                                                  "Expect:{0} Compute:{1}",
                                                        data.Length,
                                                        ((escapedCount * 2) + unescapedCount)));
            }

            // The final length is literal bytes plus one per escape pair. This equals curPos.
            Array.Resize(ref unescaped, unescapedCount + escapedCount);

            return unescaped;
        }

        /// <summary>
        /// Check whether the provided stream contains the starting character.
        /// </summary>
        /// <returns>true if the Start byte is in the stream, false otherwise.</returns>
        /// <param name="stream">Stream.</param>
        public static bool HasStartCharacter(byte[] stream)
        {
            if (stream == null)
            {
                return false;
            }

            int startIdx = 0;
            int search = Array.IndexOf(stream, StartCharacter, startIdx);
            return search != -1;
        }

        /// <summary>
        /// Splits the provided stream into fragments with a start character.
        /// Whereas a Start character indicates a start of a new fragment.
        /// So the last fragment in the list has to checked if it is full or partially.
        /// Tries to detect Partial fragments at the beginning, and at the end.
        /// </summary>
        /// <returns>The dissected list.</returns>
        /// <param name="stream">Incoming stream.</param>
        /// <param name="firstRemain">First remaining part which cannot be clearly determined as full or partial serial protocol fragment at the beginning.</param>
        /// <param name="lastRemain">Last remaining part of the stream which is a partial Serial Protocol data fragment.</param>
        public static List<byte[]> Dissect(byte[] stream, out byte[] firstRemain, out byte[] lastRemain)
        {
            firstRemain = lastRemain = null;

            List<byte[]> dissect = new List<byte[]>();
            if (stream == null || stream.Length == 0)
            {
                return dissect;
            }

            int startPosition = 0;
            int last = -1;
            int search = Array.IndexOf(stream, StartCharacter, startPosition);
            if (search == -1)
            {
                return dissect;
            }

            while (search != -1)
            {
                if (last == -1)
                {
                    // Bytes before the first '#' cannot begin a frame, so they are handed back
                    // separately. This array is empty when the stream starts with '#'.
                    firstRemain = new byte[search];
                    Array.Copy(stream, 0, firstRemain, 0, search);

                    last = search;
                    startPosition = search + 1;
                    search = Array.IndexOf(stream, StartCharacter, startPosition);
                    continue;
                }

                /* Found s fragment, byte[] contains Start charcter OK */
                int length = search - last;
                byte[] dissectBuffer = new byte[length];

                Array.Copy(stream, last, dissectBuffer, 0, length);

                dissect.Add(dissectBuffer);

                /* update and go off for the next */
                last = search;
                startPosition = search + 1;
                search = Array.IndexOf(stream, StartCharacter, startPosition);
            }

            // The tail from the last '#' to the end is returned as lastRemain, not added to the
            // list. A single trailing '#' is dropped entirely.
            if (last != stream.Length - 1)
            {
                /* Found something different from Start character at the last index of stream */
                int length = stream.Length - last;
                lastRemain = new byte[length];

                Array.Copy(stream, last, lastRemain, 0, length);
            }

            return dissect;
        }
    }
}
