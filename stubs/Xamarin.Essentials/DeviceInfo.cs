// Stands in for Xamarin.Essentials' DeviceInfo: it describes this machine (its operating system,
// its maker and model as the firmware reports them, its host name).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        private static readonly Lazy<string> LazyManufacturer = new Lazy<string>(() => ReadFirmwareField("sys_vendor"));
        private static readonly Lazy<string> LazyModel = new Lazy<string>(() => ReadFirmwareField("product_name"));

        /// <summary>
        /// The operating system of this machine.
        /// </summary>
        public static DevicePlatform Platform
        {
            get
            {
                if (OperatingSystem.IsAndroid())
                {
                    return DevicePlatform.Android;
                }

                if (OperatingSystem.IsIOS())
                {
                    return DevicePlatform.iOS;
                }

                if (OperatingSystem.IsMacOS())
                {
                    return DevicePlatform.Create("macOS");
                }

                if (OperatingSystem.IsWindows())
                {
                    return DevicePlatform.Create("Windows");
                }

                return DevicePlatform.Create(RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "Linux" : RuntimeInformation.OSDescription);
            }
        }

        /// <summary>
        /// This machine is real hardware, not a phone emulator.
        /// </summary>
        public static DeviceType DeviceType => DeviceType.Physical;

        /// <summary>
        /// The machine's host name.
        /// </summary>
        public static string Name => Environment.MachineName;

        public static string Manufacturer => LazyManufacturer.Value;

        public static string Model => LazyModel.Value;

        /// <summary>
        /// The version of the operating system.
        /// </summary>
        public static Version Version => Environment.OSVersion.Version;

        public static string VersionString => Environment.OSVersion.VersionString;

        private static string ReadFirmwareField(string field)
        {
            try
            {
                string path = Path.Combine("/sys/class/dmi/id", field);
                if (File.Exists(path))
                {
                    string value = File.ReadAllText(path).Trim();
                    if (value.Length > 0)
                    {
                        return value;
                    }
                }
            }
            catch (Exception)
            {
                // Not readable on this machine.
            }

            return "Unknown";
        }
    }
}
