using callerio.biOnyx.Shared.Models.DTO.AccessPropertySharing;
using System;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.AccessPropertySharing
{
	/// <summary>
	/// Offline client: with no backend, triggering a synchronization completes at once without
	/// doing anything.
	/// </summary>
	public class AccessPropertySharingServiceClientLocalMode: IAccessPropertySharingServiceClient
	{
		public Task TriggerSynchronizeAccessPropertiesForAccessPointAssignedIdentificationDevicesAsync(int accessPointId)
		{
			return Task.CompletedTask;
		}

		/// <summary>
		/// Templates are shared between devices by the cloud backend, which local mode does not have.
		/// </summary>
		public Task<ApSharingUpdateRequestDto> GetAccessPropertyTemplateDataAsync()
		{
			throw new NotSupportedException();
		}

		public Task<ApSharingResult> SetAccessPropertyTemplateDataAsync(ApSharingUpdateRequestDto requestDto)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// The connected device keeps its own templates, so there is nothing to synchronize, as for the
		/// access point above.
		/// </summary>
		public Task<bool> TriggerSynchronizeAccessPropertiesForIdentificationDeviceAsync(string deviceId)
		{
			return Task.FromResult(true);
		}
	}
}
