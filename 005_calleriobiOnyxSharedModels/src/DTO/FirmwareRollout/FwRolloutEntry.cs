/*
 * Describes the outcome of a firmware rollout decision for one device: a result code plus up to
 * two update entries, each with its update method. Static factories build each outcome. If any
 * entry passed in fails IsValid, the factory returns a default instance that reports InternalError
 * and holds no entries. For combi devices the ct entry always fills the primary slot and the fp
 * entry fills the secondary slot.
 */
using callerio.biOnyx.Shared.IoT.Device;
using callerio.biOnyx.Shared.Models.FirmwareRollout;

namespace callerio.biOnyx.Shared.Models.DTO.FirmwareRollout
{
    public class FwRolloutEntry
    {
        public FwRolloutResult Result { get; set; }
        public DeviceUpdateMethod PrimaryMethod { get; set; }
        public DeviceUpdateMethod SecondaryMethod { get; set; }
        public FwUpdateEntry Primary { get; set; }
        public FwUpdateEntry Secondary { get; set; }

        /// <summary>
        /// A bare instance reports InternalError with Undefined methods and null entries, so an
        /// instance that was never filled in reads as a failure.
        /// </summary>
        public FwRolloutEntry()
        {
            Result = FwRolloutResult.InternalError;
            PrimaryMethod = DeviceUpdateMethod.Undefined;
            SecondaryMethod = DeviceUpdateMethod.Undefined;
            Primary = null;
            Secondary = null;
        }

        /// <summary>
        /// Only Result is set; both methods stay Undefined and both entries stay null.
        /// </summary>
        public static FwRolloutEntry CreateError(FwRolloutResult error)
        {
            return new FwRolloutEntry { Result = error };
        }

        public static FwRolloutEntry CreateSuccessStandaloneDevice(FwUpdateEntry standalone)
        {
            if (!standalone.IsValid())
                return new FwRolloutEntry();

            return new FwRolloutEntry
            {
                Result = FwRolloutResult.Success,
                Primary = standalone,
                PrimaryMethod = standalone.Method,
            };
        }

        public static FwRolloutEntry CreateSuccessCombiDevice(FwUpdateEntry fp, FwUpdateEntry ct)
        {
            // Both parts must be valid; if either fails, neither entry is kept and the default
            // error instance is returned.
            if (!fp.IsValid() || !ct.IsValid())
                return new FwRolloutEntry();

            return new FwRolloutEntry
            {
                Result = FwRolloutResult.Success,
                Primary = ct,
                PrimaryMethod = ct.Method,
                Secondary = fp,
                SecondaryMethod = fp.Method,
            };
        }

        /// <summary>
        /// This intermediate fp step fills only the secondary slot, leaving Primary null and
        /// PrimaryMethod Undefined.
        /// </summary>
        public static FwRolloutEntry CreateIntermediateUpdateFpCombiDevice(FwUpdateEntry fp)
        {
            if (!fp.IsValid())
                return new FwRolloutEntry();

            return new FwRolloutEntry
            {
                Result = FwRolloutResult.IntermediateCombiUpdateFp,
                Secondary = fp,
                SecondaryMethod = fp.Method,
            };
        }

        /// <summary>
        /// This intermediate ct step mirrors the fp step: only the primary slot is filled and
        /// Secondary stays null.
        /// </summary>
        public static FwRolloutEntry CreateIntermediateUpdateCtCombiDevice(FwUpdateEntry ct)
        {
            if (!ct.IsValid())
                return new FwRolloutEntry();

            return new FwRolloutEntry
            {
                Result = FwRolloutResult.IntermediateCombiUpdateCt,
                Primary = ct,
                PrimaryMethod = ct.Method,
            };
        }

        public override string ToString()
        {
            // The doubled braces emit literal braces around the list; entries print through their
            // own ToString, and a null entry prints as empty text.
            return $"{{{nameof(Result)}={Result}, {nameof(PrimaryMethod)}={PrimaryMethod}, {nameof(Primary)}={Primary}, {nameof(Secondary)}={Secondary}, {nameof(SecondaryMethod)}={SecondaryMethod}}}";
        }
    }
}
