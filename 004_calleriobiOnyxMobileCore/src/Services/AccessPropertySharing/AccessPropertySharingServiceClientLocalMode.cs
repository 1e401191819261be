using callerio.biOnyx.Shared.Models.DTO.AccessPropertySharing;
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
	}
}
