using Microsoft.Extensions.Logging;

using callerio.biOnyx.Device.DeviceCommunication.CommandsData;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SmartphoneAccessHandling;
using callerio.biOnyx.Device.DeviceCommunication.Models;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Commands;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Manager;
using callerio.biOnyx.Mobile.Core.DowngradeServices;
using callerio.biOnyx.Mobile.FormsServices.GlobalApplication;
using callerio.biOnyx.Mobile.FormsServices.GlobalCommands;
using callerio.biOnyx.Mobile.FormsServices.Popup;
using callerio.biOnyx.Mobile.FormsServices.SystemKeyCalculation;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Provider;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Mobile.Core.Device;
using callerio.biOnyx.Mobile.Core.Exceptions;
using callerio.biOnyx.Mobile.Core.ViewModels;
using callerio.biOnyx.Mobile.Core.Views;
using callerio.biOnyx.Mobile.Core.Extensions;
using Prism.Mvvm;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Shared.Models.DTO.Common;
using callerio.biOnyx.Mobile.FormsServices.FirmwareUpdate;
using callerio.biOnyx.Mobile.Core.BackendAccess;
using callerio.biOnyx.Shared.Models.User;
using callerio.biOnyx.Shared.Models.Basics;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.EventLogHandling;
using callerio.biOnyx.Shared.Models.DTO.EventLog;
using callerio.biOnyx.Mobile.Core.Context;
using callerio.biOnyx.Mobile.Core.DeviceSetup;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Configurations;
using callerio.biOnyx.Mobile.Core.Mapper;
using callerio.biOnyx.Mobile.Core.Services;
using System.Linq;
using callerio.biOnyx.Mobile.Core.Role;
using callerio.biOnyx.Device.DeviceCommunication.Services;
using System.Collections.Immutable;
using callerio.biOnyx.Mobile.FormsServices.SpecialFeatures;
using static callerio.biOnyx.Mobile.Core.Logging.LogEvents;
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
