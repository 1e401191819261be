// Stands in for the fingerprint device's flash memory: what the device holds (its state and the
// secret it signs its tokens with) is written to a JSON file after each change and read back before
// each command, so the device keeps what the app set on it across starts and is one device to every
// phone that runs on the same file.
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace FingerprintDevice
{
    internal static class DeviceStateFile
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new ReplacingContractResolver(),
            Converters = { new VersionConverter() },
        };

        /// <summary>
        /// Reads the state back from the device's file, when it has one: every value as the file holds
        /// it over a new device's, collections replaced (another phone may have written it). Call
        /// under the state's lock.
        /// </summary>
        public static void Load(DeviceState state)
        {
            string path = state.Options.StateFile;
            if (path != null && File.Exists(path))
            {
                var read = new DeviceState(state.Options);
                JsonConvert.PopulateObject(File.ReadAllText(path), read, Settings);
                foreach (JsonProperty property in ((JsonObjectContract)Settings.ContractResolver.ResolveContract(typeof(DeviceState))).Properties)
                {
                    if (property.Writable && !property.Ignored)
                    {
                        property.ValueProvider.SetValue(state, property.ValueProvider.GetValue(read));
                    }
                }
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

        /// <summary>
        /// Lets the properties a state only reads (its collections) be set through their backing
        /// fields, so that reading replaces them too.
        /// </summary>
        private sealed class ReplacingContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                FieldInfo field = member.DeclaringType.GetField($"<{member.Name}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
                if (!property.Writable && field != null)
                {
                    property.ValueProvider = new ReflectionValueProvider(field);
                    property.Writable = true;
                }

                return property;
            }
        }
    }
}
