/*
 * Serves the access point operations from the locally stored system model instead of a backend,
 * for a setup that holds at most one access point. Reads take the model from
 * StateSynchronizer.LoadFromCacheAsync and map its access point, devices and functions into the
 * DTOs the backend variant returns. Writes load the model with LoadAsync, change it and store the
 * whole model again with SaveAsync. Only update and delete check the id passed in, while device
 * assignment and cache invalidation do nothing. Log retrieval throws NotSupportedException.
 */
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Shared.Device;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;

namespace callerio.biOnyx.Mobile.Core.Services.AccessPoint
{
	using Function = callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Function;
	using RelayOperation = callerio.biOnyx.Shared.Models.DTO.Relay.RelayOperationEnum;
	public class AccessPointServiceClientLocalMode: IAccessPointServiceClient
	{
		private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;
		private readonly IAppStateService appStateService;

		/// <summary>
		/// Read from the provider on every access rather than stored, so each call uses whatever
		/// synchronizer the provider hands out at that moment.
		/// </summary>
		private IStateSynchronizer StateSynchronizer
		{
			get { return stateSynchronizerProvider.ServiceClient; }
		}

		public AccessPointServiceClientLocalMode(IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider, IAppStateService appStateService)
		{
			this.stateSynchronizerProvider = stateSynchronizerProvider ?? throw new ArgumentNullException(nameof(stateSynchronizerProvider));
			this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
		}

		public async Task<bool> AccessPointExistsAsync(string name)
		{
			LocalModeSystem localModeSystem = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);
			// A model without an access point reports every name as free; the comparison is exact
			// and case-sensitive.
			return localModeSystem.AccessPoint != null && name == localModeSystem.AccessPoint.Name;
		}

		public async Task<AccessPointOverviewDTO> CreateAccessPointForLocationAsync(AccessPointCreationDTO accessPointCreationData)
		{
			// Writes load through LoadAsync rather than taking the cached copy, and the changed
			// model is saved back as a whole.
			LocalModeSystem localModeModel = await StateSynchronizer.LoadAsync(false, CancellationToken.None, true).ConfigureAwait(true);
			// Any access point already in the model is replaced, as the model has room for only
			// one.
			localModeModel.AccessPoint = new callerio.biOnyx.Mobile.Core.LocalMode.DataModel.AccessPoint(1)
			{
				Name = accessPointCreationData.Name,
				AccessPointType = accessPointCreationData.AccessPointType
			};
			await StateSynchronizer.SaveAsync(localModeModel);
			// The returned overview is built from the access point just saved, with the same fixed
			// values the read methods use.
			return new AccessPointOverviewDTO(localModeModel.AccessPoint.Id, localModeModel.AccessPoint.Name, 0, 0, callerio.biOnyx.Shared.Models.IoT.Messages.Status.AccessPointStatus.None, localModeModel.AccessPoint.AccessPointType);
		}

		public async Task<AccessPointDetailDTO> GetAccessPointDetailAsync(int accessPointId)
		{
			LocalModeSystem localModeSystem = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);
			// Both a missing model and a model without an access point lead to an empty
			// AccessPointDetailDTO rather than an exception.
			bool hasAccessPoint = localModeSystem != null && localModeSystem.AccessPoint != null;
			if (hasAccessPoint)
			{
				var accessPointOverview = new AccessPointOverviewDTO(localModeSystem.AccessPoint.Id, localModeSystem.AccessPoint.Name, 0, 0, callerio.biOnyx.Shared.Models.IoT.Messages.Status.AccessPointStatus.None, localModeSystem.AccessPoint.AccessPointType);
				List<Function> functions = localModeSystem.Functions.ToList();
				// Functions whose relay operation is None are left out, so three functions with
				// one of them None give two overviews. Each one kept is reported online and tied
				// to the serial number of the currently connected device.
				List<FunctionOverviewDTO> functionOverviews = functions.Where(f => f.RelayOperation != RelayOperation.None).Select(f => new FunctionOverviewDTO()
				{
					Id = f.Id,
					RelayId = f.RelayId,
					Name = f.Name,
					Type = f.FunctionType,
					Operation = f.RelayOperation,
					Duration = f.Duration,
					OnlineStatus = DeviceOnlineStatus.Online,
					DeviceId = appStateService.CurrentDeviceConnection.SerialNumber
				}).ToList();
				AccessPointDetailDTO detail = new AccessPointDetailDTO()
				{
					AccessPoint = accessPointOverview,
					Functions = functionOverviews
				};
				return detail;
			}
			return new AccessPointDetailDTO();
		}


		public async Task<IEnumerable<AccessPointOverviewDTO>> GetAccessPointOverviewForCurrentSystemAsync()
		{
			// The list holds one entry when the model has an access point and is empty otherwise.
			var accessPointList = new List<AccessPointOverviewDTO>();
			LocalModeSystem localModeSystem = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);
			if (localModeSystem.AccessPoint != null)
			{
				var accessPointOverview = new AccessPointOverviewDTO(localModeSystem.AccessPoint.Id, localModeSystem.AccessPoint.Name, 0, 0, callerio.biOnyx.Shared.Models.IoT.Messages.Status.AccessPointStatus.None, localModeSystem.AccessPoint.AccessPointType);
				accessPointList.Add(accessPointOverview);
			}
			return accessPointList;
		}


		public async Task<IEnumerable<AccessPointOverviewDTO>> GetAccessPointsForFunctionAsync(int functionId)
		{
			// functionId is not looked at: the single access point is returned for any function,
			// or an empty list when there is none.
			return await GetAccessPointOverviewForCurrentSystemAsync().ConfigureAwait(true);
		}

		public async Task<AccessPointDeviceDetailsDTO> GetDevicesForAccessPointAsync(int accessPointId)
		{
			var deviceDetails = new AccessPointDeviceDetailsDTO
			{
				AccessPointId = accessPointId
			};
			LocalModeSystem localModeSystem = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);
			// With no devices both lists stay as the DTO initializes them; only AccessPointId is
			// filled in.
			if (localModeSystem.Devices != null && localModeSystem.Devices.Count > 0)
			{
				// Devices are split by type: fingerprint readers become identification devices and
				// controllers become actors, each with its relay count as FunctionCount. A device
				// of neither type appears in neither list.
				deviceDetails.IdentificationDevices = localModeSystem.Devices.Where(d => d.DeviceType.IsFingerprint()).Select(d => new DeviceAccessPointOverviewDTO()
				{
					Name = d.Name,
					DeviceId = d.Id,
					DeviceType = d.DeviceType,
					FunctionCount = d.NumOfRelays
				}).ToList();
				deviceDetails.ActorDevices = localModeSystem.Devices.Where(d => d.DeviceType.IsController()).Select(d => new DeviceAccessPointOverviewDTO()
				{
					Name = d.Name,
					DeviceId = d.Id,
					DeviceType = d.DeviceType,
					FunctionCount = d.NumOfRelays
				}).ToList();
			}
			return deviceDetails;
		}

		public async Task<IEnumerable<FunctionOverviewDTO>> GetFunctionsForAccessPointAsync(int accessPointId)
		{
			LocalModeSystem localModeSystem = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);
			// accessPointId is not used; all functions of the system are returned, with the same
			// filter and mapping as in GetAccessPointDetailAsync.
			List<Function> functions = localModeSystem.Functions.ToList();
			List<FunctionOverviewDTO> functionOverviews = functions.Where(f => f.RelayOperation != RelayOperation.None).Select(f => new FunctionOverviewDTO()
			{
				Id = f.Id,
				RelayId = f.RelayId,
				Name = f.Name,
				Type = f.FunctionType,
				Operation = f.RelayOperation,
				Duration = f.Duration,
				OnlineStatus = DeviceOnlineStatus.Online,
				DeviceId = appStateService.CurrentDeviceConnection.SerialNumber
			}).ToList();
			return functionOverviews;
		}

		/// <summary>
		/// Creates the single access point of local mode, as CreateAccessPointForLocationAsync does;
		/// the devices and functions of the system all belong to it.
		/// </summary>
		public async Task<AccessPointOverviewDTO> CreateAndConfigureAccessPointAsync(AccessPointCreationAndConfigurationDTO accessPointCreationData)
		{
			// Same steps as CreateAccessPointForLocationAsync: only Name and AccessPointType are
			// taken from the input.
			LocalModeSystem localModeModel = await StateSynchronizer.LoadAsync(false, CancellationToken.None, true).ConfigureAwait(true);
			localModeModel.AccessPoint = new callerio.biOnyx.Mobile.Core.LocalMode.DataModel.AccessPoint(1)
			{
				Name = accessPointCreationData.Name,
				AccessPointType = accessPointCreationData.AccessPointType
			};
			await StateSynchronizer.SaveAsync(localModeModel).ConfigureAwait(true);
			return new AccessPointOverviewDTO(localModeModel.AccessPoint.Id, localModeModel.AccessPoint.Name, 0, 0, callerio.biOnyx.Shared.Models.IoT.Messages.Status.AccessPointStatus.None, localModeModel.AccessPoint.AccessPointType);
		}

		/// <summary>
		/// Access logs are collected by the cloud backend, which local mode does not have.
		/// </summary>
		public Task<IEnumerable<LogOverviewDTO>> GetLogsForAccessPointAsync(int accessPointId)
		{
			throw new NotSupportedException();
		}

		public async Task UpdateAccessPointAsync(int accessPointId, UpdateAccessPointDTO updateDTO)
		{
			LocalModeSystem localModeModel = await StateSynchronizer.LoadAsync(false, CancellationToken.None, true).ConfigureAwait(true);
			// A missing access point or a different id throws before anything is saved, so the
			// stored model stays unchanged.
			if (localModeModel.AccessPoint == null || localModeModel.AccessPoint.Id != accessPointId)
			{
				throw LocalModeDataModelException.NotFound<callerio.biOnyx.Mobile.Core.LocalMode.DataModel.AccessPoint>();
			}
			localModeModel.AccessPoint.Name = updateDTO.Name;
			// Only name and type change; the id stays, so later calls with the same id still
			// match.
			localModeModel.AccessPoint.AccessPointType = updateDTO.Type;
			await StateSynchronizer.SaveAsync(localModeModel).ConfigureAwait(true);
		}

		public async Task DeleteAccessPointAsync(int accessPointId)
		{
			LocalModeSystem localModeModel = await StateSynchronizer.LoadAsync(false, CancellationToken.None, true).ConfigureAwait(true);
			if (localModeModel.AccessPoint == null || localModeModel.AccessPoint.Id != accessPointId)
			{
				throw LocalModeDataModelException.NotFound<callerio.biOnyx.Mobile.Core.LocalMode.DataModel.AccessPoint>();
			}
			// Clearing the property removes the access point; the model's devices and functions
			// are kept.
			localModeModel.AccessPoint = null;
			await StateSynchronizer.SaveAsync(localModeModel).ConfigureAwait(true);
		}

		/// <summary>
		/// A new access point needs a free name and at least one function of the connected
		/// controller; the identification devices of local mode always come with it.
		/// </summary>
		public async Task<AccessPointValidationResultEnum> ValidateAccessPointAssignmentAsync(string name)
		{
			LocalModeSystem localModeSystem = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);
			// The name check comes first. With an existing access point "Door" and no functions, a
			// call with "Door" yields NameExists, not NoFunctions.
			if (localModeSystem.AccessPoint != null && name == localModeSystem.AccessPoint.Name)
			{
				return AccessPointValidationResultEnum.NameExists;
			}
			// A function counts only if its relay operation is not None, the same filter the
			// function lists use; a null function list gives NoFunctions.
			if (localModeSystem.Functions == null || !localModeSystem.Functions.Any(f => f.RelayOperation != RelayOperation.None))
			{
				return AccessPointValidationResultEnum.NoFunctions;
			}
			return AccessPointValidationResultEnum.Valid;
		}

		/// <summary>
		/// Every device of local mode belongs to its single access point, so there is no
		/// assignment to store.
		/// </summary>
		public Task AssignDevicesToAccessPointAsync(int accessPointId, AccessPointUpdateDevicesDTO accessPointUpdateDevicesDTO)
		{
			return Task.CompletedTask;
		}

		/// <summary>
		/// The devices of the system of the given category (controllers, or fingerprint readers
		/// for identification), all online and assigned to the single access point.
		/// </summary>
		public async Task<IEnumerable<DeviceOverviewDTO>> GetDeviceOverviewForAccessPointAssignmentAsync(DeviceCategoryEnum deviceType)
		{
			LocalModeSystem localModeSystem = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(true);
			// A null device list gives an empty sequence rather than an exception.
			if (localModeSystem.Devices == null)
			{
				return Enumerable.Empty<DeviceOverviewDTO>();
			}
			// Controller selects controllers and any other category selects fingerprint devices.
			// Each listed device shows as assigned once the model has an access point and as
			// unassigned otherwise.
			return localModeSystem.Devices
				.Where(d => deviceType == DeviceCategoryEnum.Controller ? d.DeviceType.IsController() : d.DeviceType.IsFingerprint())
				.Select(d => new DeviceOverviewDTO()
				{
					Id = d.Id,
					Name = d.Name,
					SerialNumber = d.Id,
					DeviceType = d.DeviceType,
					OnlineStatus = DeviceOnlineStatus.Online,
					IsAccessPointAssigned = localModeSystem.AccessPoint != null
				})
				.ToList();
		}

		/// <summary>
		/// No cache is kept in local mode, so there is nothing to drop; the method only satisfies
		/// IAccessPointServiceClient.
		/// </summary>
		public void InvalidateOverviewCache()
		{

		}

	}
}
