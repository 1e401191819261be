/*
 * Talks to the backend about the access points of the currently selected system. Each REST path is
 * built from that system's id and the AccessPoint controller name, then passed to dataAccess. The
 * overview list and each access point's detail are read through cachingService, keyed by their
 * request URL; the other reads go straight to the backend. Each write first completes its request
 * and only then removes the cache entries it makes stale: the overview, the touched access point's
 * detail, or the device overview. A request that throws therefore leaves the cache as it was.
 * Because every key carries the system id, switching systems reads separate cache entries.
 */
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Caching;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.Log;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.AccessPoint
{
	public class AccessPointServiceClientBionyxMode: IAccessPointServiceClient
	{
		private readonly IDataAccess dataAccess;
		private readonly CachingService cachingService;
		private readonly IAppStateService appStateService;

		/// <summary>
		/// Controller segment placed after the system id in every URL this class builds, the cache
		/// keys included.
		/// </summary>
		public string RestController
		{
			get { return "AccessPoint"; }
		}

		public AccessPointServiceClientBionyxMode(IDataAccess dataAccess, CachingService cachingService, IAppStateService appStateService)
		{
			this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
			this.cachingService = cachingService ?? throw new ArgumentNullException(nameof(cachingService));
			this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
		}

		public async Task<IEnumerable<AccessPointOverviewDTO>> GetAccessPointOverviewForCurrentSystemAsync()
		{
			string url = GetOverviewUrl();
			// The overview URL serves both as the cache key and as the request address, so
			// InvalidateOverviewCache removes exactly this entry.
			return await cachingService.GetAndUpdateAsync(url, () =>
			{
				return dataAccess.GetAsync<IEnumerable<AccessPointOverviewDTO>>(url);
			}).ConfigureAwait(true);
		}

		public async Task<AccessPointOverviewDTO> CreateAccessPointForLocationAsync(AccessPointCreationDTO accessPointCreationData)
		{
			AccessPointOverviewDTO newAccessPoint = await dataAccess
				.PostWithResultAsync<AccessPointOverviewDTO, AccessPointCreationDTO>(
					$"System/{appStateService.GetCurrentSystemId()}/{RestController}",
					accessPointCreationData).ConfigureAwait(true);
			// A new access point changes the list, so the cached overview is dropped, but only
			// after the post has succeeded; if it throws, this line is never reached.
			InvalidateOverviewCache();
			return newAccessPoint;
		}

		public async Task<AccessPointOverviewDTO> CreateAndConfigureAccessPointAsync(AccessPointCreationAndConfigurationDTO accessPointCreationData)
		{
			AccessPointOverviewDTO newAccessPoint = await dataAccess
				.PostWithResultAsync<AccessPointOverviewDTO, AccessPointCreationAndConfigurationDTO>(
					$"System/{appStateService.GetCurrentSystemId()}/{RestController}/configure",
					accessPointCreationData).ConfigureAwait(true);
			InvalidateOverviewCache();
			return newAccessPoint;
		}

		public Task<bool> AccessPointExistsAsync(string name)
		{
			var url = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/exists/{name}";
			var parameter = new Dictionary<string, string>
			{
				["name"] = name
			};

			return dataAccess.GetAsync<bool>(url, parameter);
		}

		public async Task<AccessPointDetailDTO> GetAccessPointDetailAsync(int accessPointId)
		{
			// Keyed by GetDetailsUrl, which yields the same string as the request below, so the
			// update, delete and device assignment methods can remove this entry by that URL.
			return await cachingService.GetAndUpdateAsync(GetDetailsUrl(accessPointId), () =>
			{
				return dataAccess.GetAsync<AccessPointDetailDTO>($"System/{appStateService.GetCurrentSystemId()}/{RestController}/{accessPointId}");
			}).ConfigureAwait(true);
		}

		public Task<IEnumerable<LogOverviewDTO>> GetLogsForAccessPointAsync(int accessPointId)
		{
			// Logs are not cached, so each call reaches the backend.
			return dataAccess.GetAsync<IEnumerable<LogOverviewDTO>>($"System/{appStateService.GetCurrentSystemId()}/{RestController}/{accessPointId}/logs");
		}

		public async Task UpdateAccessPointAsync(int accessPointId, UpdateAccessPointDTO updateDTO)
		{
			var detailsUrl = GetDetailsUrl(accessPointId);
			// Updates are posted to the detail URL itself, the same address that keys the cached
			// detail.
			await dataAccess.PostAsync(detailsUrl, updateDTO).ConfigureAwait(true);
			// Name and type show in both the list and the detail, so both entries are removed in
			// one call.
			cachingService.Remove(GetOverviewUrl(), detailsUrl);
		}

		public async Task DeleteAccessPointAsync(int accessPointId)
		{
			var detailsUrl = GetDetailsUrl(accessPointId);
			await dataAccess.DeleteAsync(detailsUrl).ConfigureAwait(true);
			cachingService.Remove(GetOverviewUrl(), detailsUrl);
			// Deleting also clears the cached device overview of the system, the same entry that
			// device assignment clears.
			RemoveDeviceOverviewCache();
		}

		public async Task<AccessPointValidationResultEnum> ValidateAccessPointAssignmentAsync(string name)
		{
			var url = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/validate";

			Dictionary<string, string> parameters = new Dictionary<string, string>
			{
				["name"] = name
			};
			return await dataAccess.GetAsync<AccessPointValidationResultEnum>(url, parameters).ConfigureAwait(true);
		}

		public async Task<AccessPointDeviceDetailsDTO> GetDevicesForAccessPointAsync(int accessPointId)
		{
			var url = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/{accessPointId}/devices";
			return await dataAccess.GetAsync<AccessPointDeviceDetailsDTO>(url).ConfigureAwait(true);
		}

		public async Task AssignDevicesToAccessPointAsync(int accessPointId, AccessPointUpdateDevicesDTO accessPointUpdateDevicesDTO)
		{
			var url = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/{accessPointId}/devices";
			await dataAccess.PostAsync(url, accessPointUpdateDevicesDTO).ConfigureAwait(true);
			// Only this access point's detail entry is removed; the cached access point overview
			// stays.
			cachingService.Remove(GetDetailsUrl(accessPointId));
			RemoveDeviceOverviewCache();
		}

		public async Task<IEnumerable<DeviceOverviewDTO>> GetDeviceOverviewForAccessPointAssignmentAsync(DeviceCategoryEnum deviceType)
		{
			var url = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/devices";

			Dictionary<string, string> parameters = new Dictionary<string, string>
			{
				["deviceType"] = deviceType.ToString()
			};
			// The device category goes to the backend as its enum name in the deviceType query
			// parameter.
			return await dataAccess.GetAsync<IEnumerable<DeviceOverviewDTO>>(url, parameters).ConfigureAwait(true);
		}

		private string GetOverviewUrl()
		{
			// Example: with current system id 7 this gives "System/7/AccessPoint/overview".
			return $"System/{appStateService.GetCurrentSystemId()}/{RestController}/overview";
		}

		private string GetDetailsUrl(int accessPointId)
		{
			// Example: system 7 and access point 12 give "System/7/AccessPoint/12", used as cache
			// key and as the address for get, post and delete.
			return $"System/{appStateService.GetCurrentSystemId()}/{RestController}/{accessPointId}";
		}

		public void InvalidateOverviewCache()
		{
			// Public, so other code can drop the overview entry of the current system.
			cachingService.Remove(GetOverviewUrl());
		}

		public async Task<IEnumerable<AccessPointOverviewDTO>> GetAccessPointsForFunctionAsync(int functionId)
		{
			var url = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/accesspoints/{functionId}";
			return await dataAccess.GetAsync<IEnumerable<AccessPointOverviewDTO>>(url).ConfigureAwait(true);
		}

		public async Task<IEnumerable<FunctionOverviewDTO>> GetFunctionsForAccessPointAsync(int accessPointId)
		{
			var url = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/{accessPointId}/functions";
			return await dataAccess.GetAsync<IEnumerable<FunctionOverviewDTO>>(url).ConfigureAwait(true);
		}

		private void RemoveDeviceOverviewCache()
		{
			// Key of the current system's device overview, e.g. "System/7/Device/overview"; it
			// sits under the Device controller, not under RestController.
			var functionListUrl = $"System/{appStateService.GetCurrentSystemId()}/Device/overview";
			cachingService.Remove(functionListUrl);
		}
	}
}
