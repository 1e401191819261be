using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using callerio.biOnyx.Shared.Helpers;

namespace callerio.biOnyx.Shared.Models.DTO.Support
{
    /// <summary>
    /// Type of requested data from support. Should contain only data, which contains the sysId.
    /// </summary>
    public enum SupportDataType
    {
        /// <summary>
        /// Data which is stored in '/files/[sysUUID]/[deviceSn]'. Example files are 'finger-[id].dat', 'face-*[id].dat', 'eye-[id].dat', 'vein-[id].dat'
        /// </summary>
        BiometricData,
        /// <summary>
        /// Data which is stored in '/files/[sysUUID]/[deviceSn]'. Example file is only 'access.log'
        /// </summary>
        AccessLog,
        /// <summary>
        /// Data which is stored in '/files/[sysUUID]/[deviceSn]'. Example file is only 'biometriclog.log'
        /// </summary>
        BiometricLog,
        /// <summary>
        /// Images taken by the fingerprint sensor.
        /// </summary>
        Image,
        /// <summary>
        /// Not a data type: marks that the device the data was requested from is missing.
        /// </summary>
        MissingDevice,
    }
    /// <summary>
    /// Class to represent list requests. NOT a list to incorporate check methods
    /// </summary>
    public class SupFilesInfoRequestDto
    {
        /// <summary>
        /// What is requested
        /// </summary>
        public SupportDataType DataType { get; set; }

        /// <summary>
        /// System ID.
        /// </summary>
        public Guid SystemId { get; set; }

        /// <summary>
        /// Start of time range
        /// </summary>
        public DateTime UtcStart { get; set; }

        /// <summary>
        /// End of time range
        /// </summary>
        public DateTime UtcEnd { get; set; }

        /// <summary>
        /// List of FP Devices. If empty, request is for whole system.
        /// </summary>
        public IEnumerable<string> FpDevices { get; set; }

        /// <summary>
        /// Parameterless constructor for JSON
        /// </summary>
        public SupFilesInfoRequestDto() { }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="sysId"></param>
        /// <param name="utcStart"></param>
        /// <param name="utcEnd"></param>
        /// <param name="fpDevices"></param>
        public SupFilesInfoRequestDto(SupportDataType dataType, Guid sysId, DateTime utcStart, DateTime utcEnd, IEnumerable<string> fpDevices = null)
        {
            // Every declared data type is in the allowed list, so this rejects only out-of-range
            // integer values.
            if (!SupportDataTypeHelper.IsAllowed(dataType))
                throw new ArgumentException($"SupFilesInfoRequestDto: {nameof(SupportDataType)}[{dataType}] is not allowed.");

            DataType = dataType;
            SystemId = sysId;
            UtcStart = utcStart;
            UtcEnd = utcEnd;
            // An empty device list means the request covers every device of the system.
            FpDevices = fpDevices ?? new List<string>();
        }


        /// <summary>
        /// Check data
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // The end must be strictly after the start, so a range of zero length, such as both
            // bounds at 12:00, is rejected.
            return SupportDataTypeHelper.IsAllowed(DataType) &&
                   SystemId != Guid.Empty &&
                   UtcEnd > UtcStart;
        }


        /// <summary>
        /// Creates a string formatted: {key1=value1, key2=value2}", key=value pair for all properties.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Dates are printed in ISO 8601 so log lines can be compared across time zones.
            return "{" + $"" +
                   $"{nameof(DataType)}={DataType}, " +
                   $"{nameof(SystemId)}={SystemId}, " +
                   $"{nameof(UtcStart)}={UtcStart.ToStringIso8601()}, " +
                   $"{nameof(UtcEnd)}={UtcEnd.ToStringIso8601()}, " +
                   $"{nameof(FpDevices)}={CommonHelpers.ToString<string>(FpDevices)}" +
                   "}";
        }
    }


    /// <summary>
    /// Support path count sum entry.
    /// </summary>
    public class SupFilePathEntryDto
    {
        /// <summary>
        /// Path of file, which is readable for FP-device. Example '/files/sysUuid/deviceSn/finger-1.dat'
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// count of entries
        /// </summary>
        public int Count { get; set; }


        /// <summary>
        /// sum of all entries in byte
        /// </summary>
        public int SumSize { get; set; }

        /// <summary>
        /// All entries in that path.
        /// </summary>
        public IEnumerable<Tuple<string, int>> Entries { get; set; }


        /// <summary>
        /// Parameterless constructor for JSON
        /// </summary>
        public SupFilePathEntryDto()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="path"></param>
        /// <param name="entries"></param>
        public SupFilePathEntryDto(string path, IEnumerable<Tuple<string, int>> entries)
        {
            // The entries are enumerated three times below; a lazy sequence is run again each
            // time, and a null argument throws.
            Path = path;
            // Count is taken from the entries here and is not updated if Entries is later replaced
            // through the setter.
            Count = entries.Count();
            Entries = entries;
            // Item2 is the size in bytes. The sum is an int, so it wraps or throws past about 2
            // GB, depending on the checked context; entries of 10 and 20 give 30.
            SumSize = entries.Sum(s => s.Item2);
        }


        /// <summary>
        /// Creates a string formatted: {key1=value1, key2=value2}", key=value pair for all properties.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "{" + $"{nameof(Path)}={Path}, {nameof(Count)}={Count}, {nameof(SumSize)}={SumSize}" + "}";
        }
    }


    /// <summary>
    /// Response to a files-info request, with one path entry per file path and the devices that
    /// answered.
    /// </summary>
    public class SupFilesInfoResponseDto
    {
        /// <summary>
        /// Original data type
        /// </summary>
        public SupportDataType DataType { get; set; }

        /// <summary>
        /// Requested System Id.
        /// </summary>
        public Guid SystemId { get; set; }

        /// <summary>
        /// List of count, where key is path with file name, and value is count
        /// </summary>
        public IEnumerable<SupFilePathEntryDto> Entries { get; set; }

        /// <summary>
        /// Devices, which had send a respond
        /// </summary>
        public IEnumerable<string> Devices { get; set; }
        /// <summary>
        /// Parameter less constructor for JSON
        /// </summary>
        public SupFilesInfoResponseDto()
        {
            // Both lists start empty so a device that sends no answer still yields a response that
            // can be enumerated.
            Entries = new List<SupFilePathEntryDto>();
            Devices = new List<string>();
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="sysId"></param>
        public SupFilesInfoResponseDto(SupportDataType dataType, Guid sysId)
        {
            DataType = dataType;
            SystemId = sysId;
            Entries = new List<SupFilePathEntryDto>();
            Devices = new List<string>();
        }
    }


    /// <summary>
    /// Helper for Support Data types.
    /// </summary>
    public static class SupportDataTypeHelper
    {
        /// <summary>
        /// All allowed support data types.
        /// </summary>
        private static readonly SupportDataType[] AllowedDataTypes = {
            SupportDataType.BiometricData,
            SupportDataType.AccessLog,
            SupportDataType.BiometricLog
        };


        /// <summary>
        /// Check if given data type is not bound to a device
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static bool IsWithoutDevice(SupportDataType t)
        {
            // Only AccessLog is treated as not bound to a device; every other type, including any
            // type added later, counts as bound to one.
            return t == SupportDataType.AccessLog;
        }
        /// <summary>
        /// Check if given data type is bound to a device
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static bool IsWithDevice(SupportDataType t)
        {
            return !IsWithoutDevice(t);
        }


        /// <summary>
        /// Check if given data type is allowed
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static bool IsAllowed(SupportDataType t)
        {
            return AllowedDataTypes.Contains(t);
        }
    }
}
