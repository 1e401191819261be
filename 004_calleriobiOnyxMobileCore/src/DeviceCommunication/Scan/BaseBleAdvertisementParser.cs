/*
 * Base class for parsers that turn a BLE scan result into an IDeviceConnection. Subclasses
 * implement ParseScanResult and read advertisement bytes with the protected helpers below. Each
 * helper sets its out value to a default first, checks that the array is non-null and long enough,
 * and only then reads, returning false instead of throwing on short input. The injected logger
 * factory, encryption key provider and runtime platform are stored here for subclasses to pass on
 * to the connections they build.
 */
using System;
using System.Collections.Generic;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Microsoft.Extensions.Logging;
using callerio.biOnyx.Shared.Models.Encryption;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using Newtonsoft.Json;
using Shiny.BluetoothLE;
using Shiny.BluetoothLE.Managed;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan
{
    public abstract class BaseBleAdvertisementParser
    {
        /// <summary>
        /// Each dependency is required: a null argument throws ArgumentNullException, so subclasses
        /// can use the properties without null checks.
        /// </summary>
        protected BaseBleAdvertisementParser(ILoggerFactory loggerFactory, IEncryptionKeyProvider encryptionKeyFactory, IRuntimePlatform runtimePlatform)
        {
            LoggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            EncryptionKeyFactory = encryptionKeyFactory ?? throw new ArgumentNullException(nameof(encryptionKeyFactory));
            RuntimePlatform = runtimePlatform ?? throw new ArgumentNullException(nameof(runtimePlatform));
        }

        /// <summary>
        /// Implementations return the connection built from one scan result, or null when the
        /// advertisement cannot be used.
        /// </summary>
        public abstract IDeviceConnection ParseScanResult(ManagedScanResult sc, DeviceCertVerificationChainsDto caCertifcates, BleServiceType bleServiceType,
            Dictionary<string, IEnumerable<string>> associatedDevices);

        protected ILoggerFactory LoggerFactory { get; }
        protected IEncryptionKeyProvider EncryptionKeyFactory { get; }
        protected IRuntimePlatform RuntimePlatform { get; }

        protected bool ReadInt16(byte[] array, int index, out short val)
        {
            val = 0;

            // The read must fit inside the array: with length 4, index 2 passes (4 < 4 is false)
            // and reads bytes 2 and 3, while index 3 fails (4 < 5).
            if (array == null || array.Length < index + 2)
            {
                return false;
            }

            byte[] twoBytes = new byte[2];
            Array.Copy(array, index, twoBytes, 0, twoBytes.Length);
            // BitConverter uses the machine's byte order, so on a little-endian host bytes 0x01
            // 0x02 give 0x0201.
            val = BitConverter.ToInt16(twoBytes, 0);

            return true;
        }

        protected static bool ReadInt16BigEndian(byte[] array, int index, out short val)
        {
            val = 0;

            if (array == null || array.Length < index + 2)
            {
                return false;
            }

            var twoBytes = new byte[2];
            Array.Copy(array, index, twoBytes, 0, twoBytes.Length);
            // Unlike ReadInt16, the byte order is fixed: bytes 0x01 0x02 always give 0x0102,
            // whatever the host.
            val = BinaryEncoding.Binary.BigEndian.GetInt16(twoBytes, 0);

            return true;
        }

        protected bool ReadChar(byte[] array, int index, out char val)
        {
            val = new char();

            if (array == null || array.Length < index + 1)
            {
                return false;
            }

            byte[] oneByte = new byte[1];
            Array.Copy(array, index, oneByte, 0, oneByte.Length);
            // The byte is cast straight to char, so each value 0–255 maps to U+0000–U+00FF and no
            // text encoding is applied.
            val = (char)oneByte[0];

            return true;
        }

        protected static bool ReadByte(byte[] array, int index, out byte val)
        {
            val = 0;

            if (array == null || array.Length < index + 1)
            {
                return false;
            }

            val = array[index];

            return true;
        }

        protected bool ReadInt16BigEndianAsEnum<T>(byte[] array, int index, out T enumVal) where T : struct
        {
            enumVal = default;

            if (!ReadInt16BigEndian(array, index, out var num))
            {
                return false;
            }

            // Enum.Parse accepts any numeric string, even one with no matching member, so
            // IsDefined decides the result: bytes 0x00 0x05 give 5, and true is returned only if T
            // declares a member with value 5.
            enumVal = (T)Enum.Parse(typeof(T), num.ToString());
            return Enum.IsDefined(typeof(T), enumVal);
        }
    }
}
