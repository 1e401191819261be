// Stands in for the fingerprint device's flash memory: what the device holds (its state and the
// secret it signs its tokens with) is written to a JSON file after each change and read back when
// the device is plugged in, so the device keeps what the app set on it across starts.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FingerprintDevice
{
    internal static class DeviceStateFile
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new VersionConverter() },
        };

        /// <summary>
        /// Reads the state back from the device's file, when it has one.
        /// </summary>
        public static void Load(DeviceState state)
        {
            string path = state.Options.StateFile;
            if (path != null && File.Exists(path))
            {
                JsonConvert.PopulateObject(File.ReadAllText(path), state, Settings);
            }
        }

        /// <summary>
        /// Writes the state to the device's file, when it has one. Call under the state's lock.
        /// </summary>
        public static void Save(DeviceState state)
        {
            string path = state.Options.StateFile;
            if (path == null)
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            string temporary = path + ".tmp";
            File.WriteAllText(temporary, JsonConvert.SerializeObject(state, Settings));
            File.Move(temporary, path, true);
        }
    }
}
