/*
 * Holds app-wide state for the signed-in user. System id, location, last key backup and onboarding
 * mode go through preference storage under keys prefixed with ActiveUserId, so each user sees
 * separate values and SetActiveUser decides which values are read. The device connection, the
 * flags and the found devices live only in memory. Bluetooth status changes, role changes and
 * local-mode data-model errors are passed on to settable callbacks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.LocalMode.Datamodel;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Shared.Models.DTO.Location;
using callerio.biOnyx.Shared.Models.DTO.User;
using JetBrains.Annotations;
using Shiny.BluetoothLE;

namespace callerio.biOnyx.Mobile.Core.AppState
{
    public class AppStateService : IAppStateService
    {
        private readonly IPreferenceStorageService preferenceStorageService;
        private IDeviceConnection currentDeviceConnection;

        #region UserContext

        [CanBeNull]
        public Guid ActiveUserId { get; private set; } // this is not stored in preferences on purpose, because the flow is: login > set active user > things that use the current user read from prefs e.g. fetch preferences

        [CanBeNull]
        public IDeviceConnection CurrentDeviceConnection
        {
            get => currentDeviceConnection;
            // Each non-null assignment subscribes DeviceConnectionStatusChanged to the
            // peripheral's status stream; a null Peripheral or a null stream leaves it
            // unsubscribed.
            set
            {
                currentDeviceConnection = value;
                if (currentDeviceConnection != null)
                {
                    CurrentDeviceConnection.Peripheral?.WhenStatusChanged()?.Subscribe(DeviceConnectionStatusChanged);
                }
            }
        }
        /// <summary>
        /// Passes the status on only if a callback is set; DisconnectDeviceIfConnectedAsync also
        /// calls that callback directly.
        /// </summary>
        public void DeviceConnectionStatusChanged(ConnectionState connectionState)
        {
            BluetoothConnectionStatusChangedCallback?.Invoke(connectionState);
        }


        public IAppStateService.BluetoothConnectionStatusChangedCallbackType BluetoothConnectionStatusChangedCallback { get; set; }

        /// <summary>
        /// With no UserRoleChangedCallback assigned, the role change is dropped;
        /// LmDataModelNotLoaded follows the same pattern.
        /// </summary>
        public void UserRoleChanged(UserRole newUserRole)
        {
            UserRoleChangedCallback?.Invoke(newUserRole);
        }

        public IAppStateService.UserRoleChangedCallbackType UserRoleChangedCallback { get; set; }


        public void LmDataModelNotLoaded(DataModelError dataModelError)
        {
            LmDataModelErrorCallbackCallback?.Invoke(dataModelError);
        }

        public IAppStateService.LmDataModelErrorCallbackType LmDataModelErrorCallbackCallback { get; set; }

        /// <summary>
        /// GetCurrentSystemId treats a stored Guid.Empty the same as no value.
        /// </summary>
        public Guid? CurrentSystemId
        {
            get => GetValue<Guid?>(nameof(CurrentSystemId));
            set => SetValue(nameof(CurrentSystemId), value);
        }

        public LocationDTO CurrentLocation
        {
            get => GetValue<LocationDTO>(nameof(CurrentLocation));
            set => SetValue(nameof(CurrentLocation), value);
        }

        // users might want to skip, so DateTime.MinValue means never backed up
        public DateTime LastKeyBackup
        {
            get => GetValue<DateTime>(nameof(LastKeyBackup));
            set => SetValue(nameof(LastKeyBackup), value);
        }

        public OnboardingMode OnboardingMode
        {
            // NotSet is returned as the default when the active user has nothing stored.
            get => GetValue(nameof(OnboardingMode), OnboardingMode.NotSet);
            set => SetValue(nameof(OnboardingMode), value);
        }

        #endregion

        public AppStateService(IPreferenceStorageService preferenceStorageService)
        {
            // Throws ArgumentNullException when no preference store is given.
            this.preferenceStorageService = preferenceStorageService ?? throw new ArgumentNullException(nameof(preferenceStorageService));
            ConnctToDefaultDevice = true; // always search by default; don't bypass onboarding etc
        }

        public void ClearLastKeyBackup()
        {
            LastKeyBackup = DateTime.MinValue;
        }
        public void ClearSystemIdAndLocation()
        {
            CurrentSystemId = null;
            CurrentLocation = null;
        }

        /// <summary>
        /// Changes the key prefix for every stored value, so later reads return the new user's
        /// preferences.
        /// </summary>
        public void SetActiveUser(Guid userId)
        {
            // set the currently logged in user
            this.ActiveUserId = userId;
        }

        /// <summary>
        /// For key "OnboardingMode", the stored key is the user id's string form followed directly
        /// by "OnboardingMode"; defaultValue is passed on to the store.
        /// </summary>
        private T GetValue<T>(string key, T defaultValue = default)
        {
            // userid shall never be NULL, since UserContext is set at login
            key = $"{this.ActiveUserId}{key}";
            return preferenceStorageService.GetPreference(key, defaultValue);
        }

        private void SetValue<T>(string key, T value)
        {
            // userid shall never be NULL, since UserContext is set at login
            key = $"{this.ActiveUserId}{key}";
            preferenceStorageService.SetPreference(key, value);
        }

        public Guid? GetCurrentSystemId()
        {
            // Both null and Guid.Empty return null, so callers get a single "no system" signal.
            return (CurrentSystemId.HasValue && CurrentSystemId != Guid.Empty) ? CurrentSystemId : null;
        }

        public bool BluetoothConnectionRequired
        {
            // True only when onboarding reached DirectFunctionFinished and ReconnectRequired is
            // set; OnboardingMode is read from preferences on each access.
            get { return OnboardingMode == OnboardingMode.DirectFunctionFinished && ReconnectRequired; }
        }

        public bool ReconnectRequired { get; set; }

        public bool ConnctToDefaultDevice { get; set; }

        /// <summary>
        /// Does nothing without a connection. A connection that is not connected first pushes
        /// Disconnected to the callback and then still gets DisconnectAsync. The reference is kept,
        /// unlike in ResetAsync.
        /// </summary>
        public async Task DisconnectDeviceIfConnectedAsync()
        {
            if (CurrentDeviceConnection != null)
            {
                if (!CurrentDeviceConnection.IsConnected)
                {
                    // fake callback, so that the ConnectionChip is invisible
                    BluetoothConnectionStatusChangedCallback?.Invoke(ConnectionState.Disconnected);
                }
                await CurrentDeviceConnection.DisconnectAsync().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Only a connected connection is disconnected and cleared, so a disconnected one stays
        /// assigned. FoundLocalModeDevices is always cleared, and per-user stored values are left
        /// as they are.
        /// </summary>
        public async Task ResetAsync()
        {
            // make sure we dont have anything connected
            if (CurrentDeviceConnection != null && CurrentDeviceConnection.IsConnected)
            {
                await CurrentDeviceConnection.DisconnectAsync().ConfigureAwait(true);
                CurrentDeviceConnection = null;
            }
            FoundLocalModeDevices = null;
        }

        public IEnumerable<IDeviceConnection> FoundLocalModeDevices { get; set; }

        #region software update
        public bool BleUpdateInProgress { get; set; }
        #endregion
        /// <summary>
        /// Migrate and MigrateSystemId are in-memory only, not per-user preferences.
        /// </summary>
        public bool Migrate { get; set;}
        public Guid? MigrateSystemId { get; set; }
    }
}
