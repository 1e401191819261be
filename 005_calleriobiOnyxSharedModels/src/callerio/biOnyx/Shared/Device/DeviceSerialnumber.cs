using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Device
{
    /// <summary>
    /// A device serial number: 16 digits made of the article number (6), the hardware version (2),
    /// the production week (2), the production year (2) and a running number (4), for example
    /// 4500070107230042. The article number tells the device type.
    /// </summary>
    [JsonConverter(typeof(DeviceSerialnumberJsonConverter))]
    public sealed class DeviceSerialnumber : IEquatable<DeviceSerialnumber>
    {
        public const int SerialnumberLength = 16;
        private const int ArticlenumberLength = 6;

        /// <summary>
        /// Article numbers of the products this system knows.
        /// </summary>
        private static readonly IReadOnlyDictionary<uint, DeviceTypeEnum> KnownArticlenumbers = new Dictionary<uint, DeviceTypeEnum>
        {
            { 450007u, DeviceTypeEnum.Fingerscanner },
            { 450008u, DeviceTypeEnum.DoorController },
            { 450012u, DeviceTypeEnum.ReaderController },
            { 450015u, DeviceTypeEnum.IdentificationUnitRelay },
            { 450016u, DeviceTypeEnum.LockController },
            { 450019u, DeviceTypeEnum.TorredexFingerPrint },
            { 450020u, DeviceTypeEnum.WallController },
        };

        private DeviceSerialnumber(string serialnumber, uint articlenumber, byte version, byte week, byte year, ushort postfix)
        {
            Serialnumber = serialnumber;
            Articlenumber = articlenumber;
            Version = version;
            Week = week;
            Year = year;
            Postfix = postfix;
            DeviceType = KnownArticlenumbers.TryGetValue(articlenumber, out var type) ? type : DeviceTypeEnum.Unknown;
        }

        /// <summary>
        /// The 16 digits.
        /// </summary>
        public string Serialnumber { get; }

        public uint Articlenumber { get; }

        public byte Version { get; }

        public byte Week { get; }

        public byte Year { get; }

        public ushort Postfix { get; }

        /// <summary>
        /// Type derived from the article number; Unknown for an article number this system does not know.
        /// </summary>
        public DeviceTypeEnum DeviceType { get; }

        /// <summary>
        /// Parses a serial number. Text that is not 16 digits (spaces and dashes between the groups are
        /// ignored) gives null, or an <see cref="ArgumentException"/> with <paramref name="throwIfInvalid"/> set.
        /// </summary>
        public static DeviceSerialnumber Create(string serialnumber, bool throwIfInvalid = false)
        {
            var digits = serialnumber?.Trim().Replace("-", string.Empty).Replace(" ", string.Empty);
            if (digits == null || digits.Length != SerialnumberLength || digits.Any(c => c < '0' || c > '9'))
            {
                if (throwIfInvalid)
                {
                    throw new ArgumentException($"'{serialnumber}' is no device serial number.", nameof(serialnumber));
                }

                return null;
            }

            var articlenumber = uint.Parse(digits.Substring(0, ArticlenumberLength), CultureInfo.InvariantCulture);
            var version = byte.Parse(digits.Substring(6, 2), CultureInfo.InvariantCulture);
            var week = byte.Parse(digits.Substring(8, 2), CultureInfo.InvariantCulture);
            var year = byte.Parse(digits.Substring(10, 2), CultureInfo.InvariantCulture);
            var postfix = ushort.Parse(digits.Substring(12, 4), CultureInfo.InvariantCulture);

            return new DeviceSerialnumber(digits, articlenumber, version, week, year, postfix);
        }

        /// <summary>
        /// Whether the text is a serial number (see <see cref="Create"/>); null is not.
        /// </summary>
        public static bool IsValid(string serialnumber, bool throwIfInvalid = false)
        {
            return Create(serialnumber, throwIfInvalid) != null;
        }

        /// <summary>
        /// Whether this instance holds 16 digits (a deserialized instance may not).
        /// </summary>
        public bool IsValid(bool throwIfInvalid = false)
        {
            return IsValid(Serialnumber, throwIfInvalid);
        }

        public bool IsController()
        {
            return DeviceType.IsController();
        }

        public bool IsFingerprint()
        {
            return DeviceType.IsFingerprint();
        }

        /// <summary>
        /// The serial number in groups, for logs and display: 450007-01-07-23-0042.
        /// </summary>
        public string ToStringFormatted()
        {
            return $"{Articlenumber:D6}-{Version:D2}-{Week:D2}-{Year:D2}-{Postfix:D4}";
        }

        public override string ToString()
        {
            return Serialnumber;
        }

        public bool Equals(DeviceSerialnumber other)
        {
            return other is not null && string.Equals(Serialnumber, other.Serialnumber, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceSerialnumber);
        }

        public override int GetHashCode()
        {
            return Serialnumber?.GetHashCode(StringComparison.Ordinal) ?? 0;
        }
    }

    /// <summary>
    /// Writes a <see cref="DeviceSerialnumber"/> as its 16 digits and reads it back.
    /// </summary>
    public sealed class DeviceSerialnumberJsonConverter : JsonConverter<DeviceSerialnumber>
    {
        public override void WriteJson(JsonWriter writer, DeviceSerialnumber value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteValue(value.Serialnumber);
        }

        public override DeviceSerialnumber ReadJson(JsonReader reader, Type objectType, DeviceSerialnumber existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            return DeviceSerialnumber.Create(reader.Value?.ToString(), false);
        }
    }

    /// <summary>
    /// Product line of a serial number.
    /// </summary>
    public static class DeviceSerialnumberHelper
    {
        public static bool IsDline(DeviceSerialnumber serialnumber)
        {
            return serialnumber != null && serialnumber.DeviceType.IsDline();
        }

        public static bool IsXline(DeviceSerialnumber serialnumber)
        {
            return serialnumber != null && serialnumber.DeviceType.IsXline();
        }

        public static bool IsSline(DeviceSerialnumber serialnumber)
        {
            return serialnumber != null && serialnumber.DeviceType.IsSline();
        }
    }
}
