/*
 * Forwards access property sharing requests for the currently selected system to the backend, each
 * under System/{system id}/AccessPropertySharing. Template data is read with a GET and written
 * with a POST on the same Transcode path, and the write returns an ApSharingResult.
 * Synchronization for an access point is a POST without a body. Synchronization for one
 * identification device is a GET whose boolean result is passed back to the caller. Nothing is
 * cached, so every call reaches the backend.
 */
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Shared.Models.DTO.AccessPropertySharing;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.AccessPropertySharing
{
	public class AccessPropertySharingServiceClientBionyxMode: IAccessPropertySharingServiceClient
	{
		private const string RestController = "AccessPropertySharing";

		private readonly IDataAccess dataAccess;
		private readonly IAppStateService appStateService;

		public AccessPropertySharingServiceClientBionyxMode(IDataAccess dataAccess, IAppStateService appStateService, ILoggerFactory loggerFactory)
		{
			this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
			this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
		}

		public async Task<ApSharingUpdateRequestDto> GetAccessPropertyTemplateDataAsync()
		{
			string url = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/Transcode";
			return await dataAccess.GetAsync<ApSharingUpdateRequestDto>(url).ConfigureAwait(true);
		}

		public async Task<ApSharingResult> SetAccessPropertyTemplateDataAsync(ApSharingUpdateRequestDto requestDto)
		{
			string url = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/Transcode";
			return await dataAccess.PostWithResultAsync<ApSharingResult, ApSharingUpdateRequestDto>(url, requestDto).ConfigureAwait(true);
		}

		public async Task TriggerSynchronizeAccessPropertiesForAccessPointAssignedIdentificationDevicesAsync(int accessPointId)
		{
			// Example: system 7 and access point 12 give
			// "System/7/AccessPropertySharing/Accesspoint/12".
			string url = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/Accesspoint/{accessPointId}";
			await dataAccess.PostAsync(url).ConfigureAwait(true);
		}

		public async Task<bool> TriggerSynchronizeAccessPropertiesForIdentificationDeviceAsync(string deviceId)
		{
			string url = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/IdentificationDevice/{deviceId}";
			return await dataAccess.GetAsync<bool>(url).ConfigureAwait(true);
		}
	}
}
