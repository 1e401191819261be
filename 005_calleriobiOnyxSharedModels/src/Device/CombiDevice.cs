using System;
using callerio.biOnyx.Shared.Device;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.Device
{
    /// <summary>
    /// Represents a combination of a fingerprint and a controller device
    /// </summary>
    public class CombiDevice
    {
        /// <summary>
        /// Fingerprint device for fp-identification
        /// </summary>
        [JsonProperty("fp")]
        public DeviceSerialnumber Fingerprint { get; set; }

        /// <summary>
        /// Controller device for actor-handling
        /// </summary>
        [JsonProperty("ctl")]
        public DeviceSerialnumber Controller { get; set; }

        /// <summary>
        /// CombiDevice Creation Utc Timestamp
        /// </summary>
        [JsonProperty("ctUtc")]
        public DateTime CtUtc { get; set; }

        /// <summary>
        ///  Empty constructor required for deserialization.
        /// </summary>
        public CombiDevice()
        {
        }

        /// <summary>
        /// Validates the given <see cref="DeviceSerialnumber"/>s and creates a new to return a CombiDevice instance
        /// or null if something is invalid/null.
        /// </summary>
        /// <param name="fp"><see cref="DeviceSerialnumber"/> for FP</param>
        /// <param name="ctl"><see cref="DeviceSerialnumber"/> for Controller</param>
        /// <returns>A <see cref="CombiDevice"/> instance or null on error</returns>
        public static CombiDevice Create(DeviceSerialnumber fp, DeviceSerialnumber ctl)
        {
            // Any invalid input gives null instead of an exception, so callers must check the
            // result.
            if (fp == null || ctl == null)
            {
                return null;
            }

            // A device cannot be paired with itself, so identical serial numbers are refused
            // before any object is built.
            if (fp.Serialnumber == ctl.Serialnumber)
            {
                return null;
            }

            // The timestamp is taken when the pair is created, and it is UTC.
            var cd = new CombiDevice {Fingerprint = fp, Controller = ctl, CtUtc = DateTime.UtcNow};

            // IsValid repeats the null and equality checks and adds the per-device check with
            // false passed to DeviceSerialnumber.IsValid.
            return cd.IsValid() ? cd : null;
        }

        /// <summary>
        /// Checks the <see cref="Fingerprint"/> and <see cref="Controller"/> for validity.
        /// After checking the serialnumber of <see cref="Fingerprint"/> and <see cref="Controller"/> is not equal.
        /// </summary>
        /// <returns>True if both <see cref="DeviceSerialnumber"/>s are valid and their serialnumbers are different.</returns>
        public bool IsValid()
        {
            // A deserialized instance can lack either member, so this check must come before any
            // Serialnumber access.
            if (Fingerprint == null || Controller == null)
            {
                return false;
            }

            if (Fingerprint.Serialnumber == Controller.Serialnumber)
            {
                return false;
            }

            return Fingerprint.IsValid(false) && Controller.IsValid(false);
        }

        /// <summary>
        /// Returns false, meaning no change, when r is null or invalid. This instance is not
        /// checked, so a null Fingerprint or Controller here throws.
        /// </summary>
        public bool HasAnyDeviceMemberChanged(CombiDevice r)
        {
            if (r == null || !r.IsValid())
            {
                return false;
            }

            return Controller.Serialnumber != r.Controller.Serialnumber ||
                   Fingerprint.Serialnumber != r.Fingerprint.Serialnumber;
        }

        /// <summary>
        /// Returns a <see cref="string"/> representation of the current instance.
        /// </summary>
        /// <returns>A string representation in the format "{Fingerprint: {0}, Controller: {1}, CtUtc: {2}}".</returns>
        public override string ToString()
        {
            return $"{{{nameof(Fingerprint)}: {Fingerprint}, {nameof(Controller)}: {Controller}, {nameof(CtUtc)}: {CtUtc}}}";
        }
    }
}
