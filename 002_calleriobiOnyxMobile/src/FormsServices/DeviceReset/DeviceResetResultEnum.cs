using Microsoft.Extensions.Logging;

using callerio.biOnyx.Device.DeviceCommunication.CommandsData;
using callerio.biOnyx.Mobile.FormsServices.GlobalApplication;
using callerio.biOnyx.Mobile.FormsServices.GlobalCommands;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Mobile.Core.Device;
using callerio.biOnyx.Mobile.Core.Exceptions;
using Prism.Mvvm;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.FormsServices.FirmwareUpdate;
using callerio.biOnyx.Mobile.Core.Services;
using System.Linq;
using System.Collections.Immutable;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.FormsServices.DeviceSynchronization;

namespace callerio.biOnyx.Mobile.FormsServices.DeviceReset
{
    /// <summary>
    /// Outcomes of a reset; every value except Ok means the device was not reset normally.
    /// </summary>
    public enum DeviceResetResultEnum
    {
        /// <summary>
        /// The reset completed.
        /// </summary>
        Ok,

        /// <summary>
        /// If the DELETE command can not be executed
        /// </summary>
        DeleteDeviceFailed,

        /// <summary>
        /// If for example the LM2.5 is already callerio+ but was not integrated into the callerio+ system from the frame of reference
        /// </summary>
        BackupKeyMissing,

        /// <summary>
        /// Backupkey missing and the device was not reset because the old system key is already stored on the device.
        /// </summary>
        NoResetRequired,
    }
}
