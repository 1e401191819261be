using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.LocalMode.Datamodel;
using callerio.biOnyx.Shared.Models.DTO.Location;
using callerio.biOnyx.Shared.Models.DTO.User;
using JetBrains.Annotations;
using Shiny.BluetoothLE;

namespace callerio.biOnyx.Mobile.Core.AppState
{
    /// <summary>
    /// In AppStateService the system, location, key backup time and onboarding mode are stored per
    /// active user. SetActiveUser must run before these are read or written.
    /// </summary>
    public interface IAppStateService
    {
        /// <summary>
        /// Currently active device connection
        /// </summary>
        [CanBeNull]
        IDeviceConnection CurrentDeviceConnection { get; set; }

        /// <summary>
        /// Currently active system (no context becomes Guid.Empty)
        /// </summary>
        [CanBeNull]
        Guid? CurrentSystemId { get; set; }

        /// <summary>
        /// Currently stored location name
        /// </summary>
        [CanBeNull]
        LocationDTO CurrentLocation { get; set; }

        /// <summary>
        /// Gets or sets the onboarding mode.
        /// </summary>
        OnboardingMode OnboardingMode { get; set; }

        /// <summary>
        /// Id of the currently active user
        /// </summary>
        Guid ActiveUserId { get; }

        // users might want to skip, so DateTime.MinValue means never backed up
        DateTime LastKeyBackup { get; set; }

        /// <summary>
        /// resets the last key backup datetime
        /// </summary>
        void ClearLastKeyBackup();

        /// <summary>
        /// cleans the stored system and location information
        /// </summary>
        void ClearSystemIdAndLocation();

        /// <summary>
        /// Sets the current user
        /// </summary>
        /// <param name="userId">active user id.</param>
        void SetActiveUser(Guid userId);

        /// <summary>
        /// Get the current systemId or null if there is no system context
        /// </summary>
        [CanBeNull]
        Guid? GetCurrentSystemId();

        /// <summary>
        /// if OnboardingMode === OnboardingMode.DirectFunctionFinished we are in LM and thus watch for bluetooth timeouts and reconnect
        /// </summary>
        bool BluetoothConnectionRequired { get; }

        /// <summary>
        /// CoordinatorService checks here ;)
        /// </summary>
        bool ReconnectRequired { get; set; }

        /// <summary>
        /// CoordinatorService checks here ;)
        /// </summary>
        bool ConnctToDefaultDevice { get; set; }



        #region software update

        /// <summary>
        /// For Software update
        /// </summary>
        bool BleUpdateInProgress { get; set; } // if it is not possible to connect because the device is being updated
        #endregion

        /// <summary>
        /// Receives status changes of the current connection. DisconnectDeviceIfConnectedAsync also
        /// sends Disconnected when the connection is not connected.
        /// </summary>
        delegate void BluetoothConnectionStatusChangedCallbackType(ConnectionState connectionState);

        /// <summary>
        /// Single callback slot. Assigning replaces the previous handler rather than adding one.
        /// </summary>
        [CanBeNull]
        BluetoothConnectionStatusChangedCallbackType BluetoothConnectionStatusChangedCallback { get; set; }

        delegate void UserRoleChangedCallbackType(UserRole newUserRole);

        [CanBeNull]
        UserRoleChangedCallbackType UserRoleChangedCallback { get; set; }

        /// <summary>
        /// Invokes UserRoleChangedCallback when one is set, and does nothing otherwise.
        /// </summary>
        void UserRoleChanged(UserRole newUserRole);

        delegate void LmDataModelErrorCallbackType(DataModelError dataModelError);

        /// <summary>
        /// Single slot, replaced on assignment. AppStateService skips the call when it is null.
        /// </summary>
        LmDataModelErrorCallbackType LmDataModelErrorCallbackCallback { get; set; }

        /// <summary>
        /// Forwards the error to LmDataModelErrorCallbackCallback when one is set.
        /// </summary>
        void LmDataModelNotLoaded(DataModelError dataModelError);

        /// <summary>
        /// Disconnect device if it is connected.
        /// </summary>
        Task DisconnectDeviceIfConnectedAsync();

        /// <summary>
        /// Local mode devices, which can be claimed
        /// </summary>
        IEnumerable<IDeviceConnection> FoundLocalModeDevices { get; set; }

        /// <summary>
        /// Reset to a new conditon, e.g. user is changed
        /// </summary>
        Task ResetAsync();

        /// <summary>
        /// set for migration, if true, set SystemId for migration after logged in
        /// </summary>
        bool Migrate { get; set; }

        /// <summary>
        /// SystemId for migration
        /// </summary>
        Guid? MigrateSystemId { get; set; }
    }
}
