/*
 * Creates and updates users through the remote user service client. CreateNewUserAsync accepts
 * only the User role and sends the name, additional info and group under a newly generated id. It
 * then uploads the optional profile image for that same id and invalidates the client's overview
 * cache. UpdateUserPermissionsAsync forwards the given permissions to the client's current-system
 * call.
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
    public class NewUserServiceBionyxMode : INewUserService
    {
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;

        /// <summary>
        /// Read from the provider on every access, so each call uses whatever client the provider
        /// exposes at that moment.
        /// </summary>
        private IUserServiceClient UserClient => this.userClientProvider.ServiceClient;

        public NewUserServiceBionyxMode(IServiceClientProvider<IUserServiceClient> userClientProvider
                                      , ILogger<NewUserServiceBionyxMode> logger)
        {
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
        }

        public async Task<Guid> CreateNewUserAsync(UserStepResult userStepResult, UserRole userRole, int groupId)
        {
            if (userRole != UserRole.User) // only supports users with UserRole = 0 in bionyx mode
            {
                throw new ArgumentException("Not valid in bionyx mode");
            }

            // The id is generated here rather than taken from the server, so the image upload
            // below can address the same user.
            var userId = Guid.NewGuid();
            var createDto = new CreateOrUpdateUserDTO()
            {
                Name = userStepResult.Name,
                AdditionalInfo = userStepResult.AdditionalInfo,
                GroupId = groupId,
            };

            var resultDto = await this.UserClient.CreateOrUpdateNonAdminUserAsync(userId, createDto).ConfigureAwait(true);

            if (userStepResult.ProfileImageData != null)
            {
                // The raw bytes are wrapped in a stream and sent with a fixed image/jpeg content
                // type; the upload is skipped when no image was captured.
                await this.UserClient.SaveProfileImageForUserAsync(userId, new MemoryStream(userStepResult.ProfileImageData), "image/jpeg").ConfigureAwait(true);
            }

            // Runs only after the create call and the optional upload both succeed; if either
            // throws, the cache is left as it was.
            this.UserClient.InvalidateOverviewCache();
            return resultDto;
        }

        public async Task UpdateUserPermissionsAsync(Guid userId, UserSystemPermissionDTO permissions)
        {
            // Guid.Empty is passed unchanged as the second identifier; the permissions object is
            // forwarded as received.
            await this.UserClient.UpdateUserPermissionsForCurrentSystemAsync(userId, Guid.Empty, permissions).ConfigureAwait(true);
        }
    }
}
