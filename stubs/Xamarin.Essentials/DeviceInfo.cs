// Stands in for Xamarin.Essentials' DeviceInfo: the phone the host plays (Android) on this machine
// (its operating system's version, its maker and model as the firmware reports them, its host name).
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        private static readonly Lazy<string> LazyManufacturer = new Lazy<string>(() => ReadFirmwareField("sys_vendor"));
        private static readonly Lazy<string> LazyModel = new Lazy<string>(() => ReadFirmwareField("product_name"));

        /// <summary>
        /// Android: the host plays the Android head (its Forms RuntimePlatform is Android too).
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;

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
