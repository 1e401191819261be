/*
 * Creates a non-admin user from the wizard's user step by saving name, additional info and group,
 * uploading an optional profile image under the same id, then clearing the overview cache.
 */
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Wizard;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Views.Users.NewUser.Services
{
	public class NewUserService : INewUserService
	{
		private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;

		private IUserServiceClient UserClient => userClientProvider.ServiceClient;

		public NewUserService(IServiceClientProvider<IUserServiceClient> userClientProvider, ILogger<NewUserService> logger)
		{
			this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
		}

		public async Task<Guid> CreateNewUserAsync(UserStepResult userStepResult, int groupId)
		{
			// The id is made locally so the image upload below can reuse it, while the method
			// returns the id the service gives back.
			Guid userId = Guid.NewGuid();
			Guid result = await UserClient.CreateOrUpdateNonAdminUserAsync(userId, new CreateOrUpdateUserDTO
			{
				Name = userStepResult.Name,
				AdditionalInfo = userStepResult.AdditionalInfo,
				GroupId = groupId
			}).ConfigureAwait(true);
			// With no image data, no upload happens; any bytes are sent as a JPEG.
			if (userStepResult.ProfileImageData != null)
			{
				await UserClient.SaveProfileImageForUserAsync(userId, new MemoryStream(userStepResult.ProfileImageData), "image/jpeg").ConfigureAwait(true);
			}
			// Cleared only after both writes have completed.
			UserClient.InvalidateOverviewCache();
			return result;
		}
	}
}
