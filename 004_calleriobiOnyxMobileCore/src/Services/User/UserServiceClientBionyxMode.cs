/*
 * Wraps the user-related REST calls of a backend behind IUserServiceClient, sending requests
 * through IDataAccess and keeping many GET results in CachingService under their request URL as
 * key. Most URLs embed the app state's current system id, so cached entries for different systems
 * are kept apart and a write clears the keys built from the same system id. Write methods call the
 * server first and only then remove the affected cache keys, so a failing request leaves the cache
 * untouched. Some combined calls fetch several DTOs in one request and seed the matching
 * single-item cache keys with the results. Signing out clears the current user and systems entries
 * through an event subscription made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Caching;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Shared.Models.DTO.Notification;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace callerio.biOnyx.Mobile.Core.Services.User
{
    /// <summary>
    /// Cache keys used here are the relative request URLs, so a read and the invalidation for it
    /// must build exactly the same string.
    /// </summary>
    public class UserServiceClientBionyxMode : IUserServiceClient
    {
        private readonly IDataAccess dataAccess;
        private readonly CachingService cachingService;
        private readonly IAppStateService appStateService;
        private readonly DataAccessConfiguration dataAccessConfiguration;
        private const string RestController = "User";

        /// <summary>
        /// Earliest time at which an interval-driven notification refresh may clear the cache
        /// again; it starts at construction time, so the first interval refresh after construction
        /// goes to the server.
        /// </summary>
        private DateTime nextRefresh = DateTime.UtcNow;

        /// <summary>
        /// The authentication service is only checked and subscribed to, not stored; because it
        /// holds this handler, it keeps this instance alive while subscribed. The logger argument
        /// is accepted but not kept.
        /// </summary>
        public UserServiceClientBionyxMode(IDataAccess dataAccess, IAuthenticationService authenticationService, CachingService cachingService, ILogger<UserServiceClientBionyxMode> logger, DataAccessConfiguration dataAccessConfiguration, IAppStateService appStateService)
        {
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));

            if (authenticationService == null)
            {
                throw new ArgumentNullException(nameof(authenticationService));
            }

            this.cachingService = cachingService ?? throw new ArgumentNullException(nameof(cachingService));

            authenticationService.UserSignedOut += AuthenticationService_UserSignedOut;

            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.dataAccessConfiguration = dataAccessConfiguration ?? throw new ArgumentNullException(nameof(dataAccessConfiguration));
        }

        // no caching
        public async Task<OutdatedApiDTO> GetCurrentUserForOutdatedApiAsync()
        {
            // The outdated-API check is never read from or written to the cache.
            var url = GetCurrentUserForOutdatedApiUrl();

            if ((this.appStateService.GetCurrentSystemId() ?? global::System.Guid.Empty) == global::System.Guid.Empty)
            {
                return await this.dataAccess.GetAsync<OutdatedApiDTO>(url).ConfigureAwait(true);
            }

            return await this.dataAccess.GetAsync<OutdatedApiDTO>(url).ConfigureAwait(true);
        }

        /// <summary>
        /// Without a current system the user is fetched directly and the cache is neither read nor
        /// written; with one, refresh first drops the cached entry so GetAndUpdateAsync has to call
        /// the server.
        /// </summary>
        public async Task<UserDTO> GetCurrentUserAsync(bool refresh = false)
        {
            var url = GetCurrentUserUrl();

            if ((this.appStateService.GetCurrentSystemId() ?? global::System.Guid.Empty) == global::System.Guid.Empty)
            {
                return await this.dataAccess.GetAsync<UserDTO>(url).ConfigureAwait(true);
            }

            if (refresh)
            {
                this.InvalidateCurrentUserCache();
            }

            // Current user is always sent from backend so we save some server calls.
            return await this.cachingService.GetAndUpdateAsync(url,
                () =>
                {
                    return this.dataAccess.GetAsync<UserDTO>(url);
                }).ConfigureAwait(true);
        }

        /// <summary>
        /// Cached under the current system's overview URL; the user write methods below remove this
        /// key after changing a user.
        /// </summary>
        public async Task<IEnumerable<UserOverviewDTO>> GetUserOverviewForCurrentSystemAsync()
        {
            var url = GetOverviewUrl();

            return await this.cachingService.GetAndUpdateAsync(url, () =>
            {
                return this.dataAccess.GetAsync<IEnumerable<UserOverviewDTO>>(url);
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// With no current system this falls back to GetCurrentUserAsync, which bypasses the cache.
        /// </summary>
        public async Task<UserDTO> GetCurrentUserAndSystemsAsync(bool refresh = false)
        {
            if ((this.appStateService.GetCurrentSystemId() ?? global::System.Guid.Empty) == global::System.Guid.Empty)
            {
                return await this.GetCurrentUserAsync(refresh).ConfigureAwait(true);
            }

            if (refresh)
            {
                this.InvalidateCurrentUserCache();
            }

            var url = GetCurrentUserAndSystemsUrl();
            // One request returns both the user and the user's systems, which are then stored
            // under the keys that GetCurrentUserAsync and GetSystemsForCurrentUserAsync read.
            var userAndSystems = await this.dataAccess.GetAsync<UserAndSystemsDTO>(url).ConfigureAwait(true);

            // Start caching
            _ = this.cachingService.GetAndUpdateAsync(GetCurrentUserUrl(),
                () =>
                {
                    return this.CachingTaskAsync(userAndSystems.User);
                });

            _ = this.cachingService.GetAndUpdateAsync(GetSystemsUrl(),
               () =>
               {
                   return this.CachingTaskAsync(userAndSystems.UserSystems);
               });

            return userAndSystems.User;
        }

        /// <summary>
        /// The current user is loaded first because the key backup cache key needs the user id.
        /// </summary>
        public async Task<UserOverviewAndBackupDTO> GetUserOverviewAndKeyBackupAsync(Guid systemId)
        {
            var user = await this.GetCurrentUserAsync().ConfigureAwait(true);

            var url = GetUserOverviewAndBackupUrl(systemId);
            // The request goes to the systemId argument, while both cache keys seeded below are
            // built from the current system id; the two match only when systemId is the current
            // system.
            var overviewAndBackup = await this.dataAccess.GetAsync<UserOverviewAndBackupDTO>(url).ConfigureAwait(true);

            // Start caching, but no need to await and save time before load user homescreen
            _ = this.cachingService.GetAndUpdateAsync(GetOverviewUrl(),
                () =>
                {
                    return this.CachingTaskAsync(overviewAndBackup.UserOverview);
                });

            _ = this.cachingService.GetAndUpdateAsync(GetKeyBackupUrl(user.UserId),
                () =>
                {
                    return this.CachingTaskAsync(overviewAndBackup.KeyBackup);
                });

            return overviewAndBackup;
        }

        /// <summary>
        /// Wraps an already-fetched value in a completed task so it fits the factory shape
        /// GetAndUpdateAsync expects, without a network call.
        /// </summary>
        private Task<T> CachingTaskAsync<T>(T dto)
        {
            return Task.FromResult(dto);
        }

        /// <summary>
        /// Returns the new user's id, or Guid.Empty when the response is empty or not a GUID; the
        /// cache is only cleared when a GUID was parsed.
        /// </summary>
        public async Task<Guid> CreateOrUpdateNonAdminUserAsync(Guid userId, CreateOrUpdateUserDTO user)
        {
            CheckCreateOrUpdateUserParameters(user);

            var createdId = (await this.dataAccess.PostWithResultAsync($"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{userId}/nonadmin", user).ConfigureAwait(true))?.ToString();

            if (!string.IsNullOrEmpty(createdId))
            {
                // The server answer arrives as a JSON string, so the surrounding quotes are
                // removed before parsing; for example "\"<guid>\"" becomes "<guid>".
                createdId = createdId.Replace("\"", "");

                if (Guid.TryParse(createdId, out var id))
                {
                    this.cachingService.Remove(this.GetOverviewUrl(), this.GetDetailsUrl(id));
                    return id;
                }
            }

            return Guid.Empty;
        }

        public async Task SaveProfileImageForUserAsync(Guid userId, global::System.IO.Stream imageStream, string contentType)
        {
            // Uploads the stream as a form file under the field name "file"; no cache key is
            // removed afterwards.
            var url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{userId}/profileimage";

            await this.dataAccess.PostFormFileAsync(url, imageStream, contentType, "file").ConfigureAwait(true);
        }

        public string ConstructProfilePictureEndpoint(Guid? userId)
        {
            // The id is lower-cased and joined to the profile image storage base URL; a null
            // userId turns into an empty string, giving the base URL alone as the relative part.
            return this.dataAccess.GenerateAbsoluteUri(this.dataAccessConfiguration.ProfileImageStorageBaseUrl, userId.ToString().ToLower(CultureInfo.CurrentCulture)).ToString();
        }

        public async Task<UserDetailsDTO> GetDetailsForUserAsync(Guid userId)
        {
            // This overload always asks the server; the overload that takes an IDataAccess reads
            // and fills the cache for the same URL.
            return await this.dataAccess.GetAsync<UserDetailsDTO>($"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{userId}/details").ConfigureAwait(true);
        }

        public async Task<UserDTO> OnboardUserAsync(
            string twoLetterIsoLangCode,
            string locationName = null,
            UserRole userRole = UserRole.SystemAdministrator)
        {
            // A missing location name is sent as an empty string; the role defaults to system
            // administrator.
            var onboardUser = new OnboardUserDTO
            {
                LocationName = locationName ?? string.Empty,
                UserRole = userRole,
                TwoLetterIsoLangCode = twoLetterIsoLangCode,
            };

            // Onboarding uses a URL without a system segment, so it works before any system is
            // selected.
            return await this.dataAccess.PostWithResultAsync<UserDTO, OnboardUserDTO>("User/onboard", onboardUser).ConfigureAwait(true);
        }

        public Task ResendEmailChangeEmailAsync(string twoLetterIsoLangCode)
        {
            return this.dataAccess.PutAsync($"User/confirmation/resend/{twoLetterIsoLangCode}");
        }

        /// <summary>
        /// Refresh clears the current user entries, which include this systems list key, before the
        /// cached read.
        /// </summary>
        public async Task<IEnumerable<UserSystemDTO>> GetSystemsForCurrentUserAsync(bool refresh = false)
        {
            if (refresh)
            {
                this.InvalidateCurrentUserCache();
            }

            var url = this.GetSystemsUrl();
            var getSystems = await this.cachingService.GetAndUpdateAsync(url,
                () =>
                {
                    return this.dataAccess.GetAsync<IEnumerable<UserSystemDTO>>(url);
                }).ConfigureAwait(true);

            return getSystems;
        }

        public Task<UserDTO> GetSystemOwnerAsync(Guid systemId)
        {
            // The URL is built from the systemId argument.
            if (systemId == Guid.Empty)
            {
                throw new ArgumentException("System id must not be empty", nameof(systemId));
            }

            var url = $"{RestController}/system-owner/{systemId}";
            return this.dataAccess.GetAsync<UserDTO>(url);
        }

        /// <summary>
        /// The raw response text is parsed as JSON into a Guid, so it has to be a quoted GUID
        /// string.
        /// </summary>
        public async Task<Guid> ChangeEmailAsync(string newEmail, string twoLetterIsoLangCode)
        {
            var changeEmailDTO = new ChangeEmailDTO
            {
                NewEmail = newEmail,
                TwoLetterIsoLangCode = twoLetterIsoLangCode,
            };

            return JsonConvert.DeserializeObject<Guid>(
                await this.dataAccess.PostWithResultAsync("User/email-change", changeEmailDTO).ConfigureAwait(true));
        }

        public async Task<Guid> UpdateAdminUserAsync(Guid userId, CreateOrUpdateUserDTO user)
        {
            CheckCreateOrUpdateUserParameters(user);

            // The owned system is looked up from a fresh server list rather than the cached
            // systems list.
            var userSystems = await this.dataAccess.GetAsync<IEnumerable<UserSystemDTO>>("User/systems").ConfigureAwait(true);

            // First throws InvalidOperationException when the user owns none of the returned
            // systems, so nothing is posted in that case.
            var selectedSystem = userSystems.First(s => s.Owner.Id == userId);

            // The update is posted to the system owned by the user, not to the current system.
            await this.dataAccess.PostWithResultAsync($"System/{selectedSystem.SystemId}/{RestController}/{userId}", user).ConfigureAwait(true);

            // The user's details, the overview and the current user entry are dropped.
            this.cachingService.Remove(this.GetOverviewUrl(), this.GetDetailsUrl(userId));
            this.cachingService.Remove(this.GetCurrentUserUrl());

            return userId;
        }

        /// <summary>
        /// Empty ids are rejected with ArgumentNullException, like a null permissions object. The
        /// PUT targets the current system id, not the systemId argument, which is only checked for
        /// emptiness.
        /// </summary>
        public async Task UpdateUserPermissionsForCurrentSystemAsync(Guid userId, Guid systemId, UserSystemPermissionDTO permissions)
        {
            if (userId == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(userId));
            }

            if (systemId == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            if (permissions == null)
            {
                throw new ArgumentNullException(nameof(permissions));
            }

            await this.dataAccess.PutAsync(
                $"{RestController}/{userId}/systems/{this.appStateService.GetCurrentSystemId()}",
                permissions).ConfigureAwait(true);

            this.cachingService.Remove(this.GetOverviewUrl(), this.GetDetailsUrl(userId));
        }

        public async Task RemoveFromSystemAsync(Guid userId)
        {
            // Only the overview and details keys of the current system are removed after the
            // server confirms the delete.
            await this.dataAccess.DeleteAsync(
                $"{RestController}/{userId}/system/{this.appStateService.GetCurrentSystemId()}").ConfigureAwait(true);

            this.cachingService.Remove(this.GetOverviewUrl(), this.GetDetailsUrl(userId));
        }

        public async Task RemoveFromSpecifiedSystemAsync(Guid userId, Guid systemId)
        {
            // The cache keys removed below are built from the current system, not from systemId.
            await this.dataAccess.DeleteAsync(
                $"{RestController}/{userId}/system/{systemId}").ConfigureAwait(true);

            this.cachingService.Remove(this.GetOverviewUrl(), this.GetDetailsUrl(userId));
        }

        /// <summary>
        /// The whole cache is cleared because the current system itself is deleted, and every
        /// system-scoped entry would point at it.
        /// </summary>
        public async Task FullyDeleteSystemAdministratorAndSystemAsync(DeleteSysAdminAndSystemDto request)
        {
            await this.dataAccess.DeleteAsync(
                $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/delete-sysadmin-system",
                request
            ).ConfigureAwait(true);

            this.cachingService.Clear();
        }

        /// <summary>
        /// Not cached; every call reaches the server.
        /// </summary>
        public Task<IEnumerable<FunctionOverviewDTO>> GetFunctionsForUserAsync(Guid userId)
        {
            return this.dataAccess.GetAsync<IEnumerable<FunctionOverviewDTO>>(
                $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{userId}/functions");
        }

        /// <summary>
        /// Cached per user and per current system;
        /// InvalidateCacheForFunctionsForUserWithAccessProperties removes the same key.
        /// </summary>
        public async Task<IEnumerable<FunctionOverviewDTO>> GetFunctionsForUserWithAccessPropertiesAsync(Guid userId)
        {
            var url = this.GetFunctionsForUserWithAccessPropertiesUrl(userId);

            var functions = await this.cachingService.GetAndUpdateAsync(
                    url,
                    () =>
                    {
                        return this.dataAccess.GetAsync<IEnumerable<FunctionOverviewDTO>>(url);
                    }).ConfigureAwait(true);

            return functions;
        }

        private string GetFunctionsForUserWithAccessPropertiesUrl(Guid userId)
        {
            return $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{userId}/functions/accessproperties";
        }

        public void InvalidateCacheForFunctionsForUserWithAccessProperties(Guid userId)
        {
            this.cachingService.Remove(this.GetFunctionsForUserWithAccessPropertiesUrl(userId));
        }

        public Task ResetProfileImageForUserAsync(Guid userId)
        {
            return this.dataAccess.GetAsync<Task>(
                $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{userId}/resetprofileimage");
        }

        /// <summary>
        /// Logs are read from the server each time and not cached.
        /// </summary>
        public async Task<IEnumerable<LogOverviewDTO>> GetLogsForUserAsync(Guid userId)
        {
            var getLogs = await this.dataAccess.GetAsync<IEnumerable<LogOverviewDTO>>(
                $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{userId}/logs").ConfigureAwait(true);

            return getLogs;
        }

        /// <summary>
        /// The email confirmation is accepted with or without a selected system; without one,
        /// Guid.Empty fills the system segment of the URL.
        /// </summary>
        public async Task AcceptEmailConfirmationAsync(Guid emailConfirmationId)
        {
            // For resetting passwords user will not have active session and no current system 
            if (!this.appStateService.GetCurrentSystemId().HasValue)
            {
                await this.dataAccess.PutAsync(
                    $"System/{Guid.Empty}/{RestController}/confirmation/{emailConfirmationId}").ConfigureAwait(true);
            }
            else
            {
                await this.dataAccess.PutAsync(
                    $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/confirmation/{emailConfirmationId}").ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Enabling changes what the overview list and the user's details show, so both keys are
        /// dropped after the PUT succeeds.
        /// </summary>
        public async Task EnableUserAsync(Guid userId)
        {
            await this.dataAccess.PutAsync(
                $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{userId}/enable").ConfigureAwait(true);

            this.InvalidateOverviewCache();
            this.InvalidateCacheForUser(userId);
        }

        public async Task DisableUserAsync(Guid userId)
        {
            await this.dataAccess.PutAsync(
                $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{userId}/disable").ConfigureAwait(true);

            this.InvalidateOverviewCache();
            this.InvalidateCacheForUser(userId);
        }

        /// <summary>
        /// Refresh always clears the cached list; interval refresh clears it at most once a minute.
        /// Example: an interval call at time t past nextRefresh clears the cache and sets
        /// nextRefresh to t+60s; another interval call at t+30s is served from cache, one at t+70s
        /// clears it again.
        /// </summary>
        public async Task<IEnumerable<NotificationOverviewDTO>> GetNotificationsForUserAsync(Guid userId, bool refresh = false, bool intervalRefresh = false)
        {
            if (refresh || (intervalRefresh && this.nextRefresh < DateTime.UtcNow))
            {
                this.InvalidateCacheForNotifications(userId);
                // The one-minute window is also reset by a forced refresh.
                this.nextRefresh = DateTime.UtcNow.AddMinutes(1);
            }

            var url = this.GetNotificationsForUserUrl(userId);

            var getNotification = await this.cachingService.GetAndUpdateAsync(
                url,
                () =>
                {
                    return this.dataAccess.GetAsync<IEnumerable<NotificationOverviewDTO>>(url);
                }).ConfigureAwait(true);

            return getNotification;
        }

        /// <summary>
        /// After the server delete the user's cached notification list is removed, so the next read
        /// refetches it.
        /// </summary>
        public async Task DeleteNotificationForUserAsync(Guid userId, string notificationId)
        {
            await this.dataAccess.DeleteAsync(
                $"System/{this.appStateService.GetCurrentSystemId()}/" +
                $"{RestController}/{userId}/notifications/{notificationId}").ConfigureAwait(true);

            this.InvalidateCacheForNotifications(userId);
        }

        public async Task DeleteAllNotificationsForUserAsync(Guid userId)
        {
            await this.dataAccess.DeleteAsync(
                $"System/{this.appStateService.GetCurrentSystemId()}/" +
                $"{RestController}/{userId}/notifications").ConfigureAwait(true);

            this.InvalidateCacheForNotifications(userId);
        }

        /// <summary>
        /// The email is appended to the path as given, without escaping.
        /// </summary>
        public async Task<bool> UserEmailExistsAsync(string email)
        {
            return await this.dataAccess.GetAsync<bool>("User/exists/" + email).ConfigureAwait(true);
        }

        /// <summary>
        /// Create or update the Backup of a random Master Password encrypted master key
        /// </summary>
        public async Task<bool> CreateOrUpdateKeyBackupAsync(Guid userId, Guid systemId, UserKeyBackupDTO userKeyBackup)
        {
            // The URL serves both as the POST target and as the cache key to remove.
            var url = GetKeyBackupUrl(userId, systemId);

            // The cached backup is invalidated under the key of the given systemId.
            var success = await this.dataAccess.PostWithResultAsync<bool, UserKeyBackupDTO>(url, userKeyBackup).ConfigureAwait(true);
            this.cachingService.Remove(url);

            return success;
        }

        /// <summary>
        /// Retrieve the users personal master key backup
        /// </summary>
        public async Task<UserKeyBackupDTO> GetKeyBackupAsync(Guid userId)
        {
            // The key is built from the current system, so GetKeyBackupUrl needs a current system
            // id to be present.
            var url = this.GetKeyBackupUrl(userId);

            var getKeyBackup = await this.cachingService.GetAndUpdateAsync(
                url,
                () =>
                {
                    return this.dataAccess.GetAsync<UserKeyBackupDTO>(url);
                }).ConfigureAwait(true);

            return getKeyBackup;
        }

        public async Task<Guid> GetUserByEmailAsync(string email)
        {
            return await this.dataAccess.GetAsync<Guid>($"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/email/{email}").ConfigureAwait(true);
        }

        /// <summary>
        /// Removes only the current system's overview entry; other systems' overview entries stay
        /// cached.
        /// </summary>
        public void InvalidateOverviewCache()
        {
            this.cachingService.Remove(this.GetOverviewUrl());
        }

        /// <summary>
        /// Removes the current system's backup entry for this user, the same key GetKeyBackupAsync
        /// caches under.
        /// </summary>
        public void InvalidateBackupKeyCache(Guid userId)
        {
            _ = this.GetKeyBackupUrl(userId);

            this.cachingService.Remove(this.GetKeyBackupUrl(userId));
        }

        /// <summary>
        /// Drops the current user and the systems list; GetCurrentUserAsync,
        /// GetCurrentUserAndSystemsAsync and GetSystemsForCurrentUserAsync call this when asked to
        /// refresh, and sign-out calls it too.
        /// </summary>
        public void InvalidateCurrentUserCache()
        {
            this.cachingService.Remove(this.GetCurrentUserUrl());

            this.cachingService.Remove(RestController);
            this.cachingService.Remove(this.GetSystemsUrl());
        }

        /// <summary>
        /// Clears only the details entry of the current system for this user.
        /// </summary>
        private void InvalidateCacheForUser(Guid userId)
        {
            this.cachingService.Remove(this.GetDetailsUrl(userId));
        }

        private void InvalidateCacheForNotifications(Guid userId)
        {
            this.cachingService.Remove(this.GetNotificationsForUserUrl(userId));
        }

        /// <summary>
        /// Shared by both create and update paths; only a null DTO is rejected, fields are not
        /// checked.
        /// </summary>
        private void CheckCreateOrUpdateUserParameters(CreateOrUpdateUserDTO createOrUpdateUserMetadata)
        {
            if (createOrUpdateUserMetadata == null)
            {
                throw new ArgumentNullException(nameof(createOrUpdateUserMetadata));
            }
        }

        /// <summary>
        /// Runs on the authentication service's sign-out event so the next user does not see the
        /// previous user's cached profile or systems.
        /// </summary>
        private void AuthenticationService_UserSignedOut(object sender, EventArgs e)
        {
            this.InvalidateCurrentUserCache();
        }

        /// <summary>
        /// Evaluates to "User", which is also the key removed by RestController in
        /// InvalidateCurrentUserCache.
        /// </summary>
        private string GetCurrentUserUrl()
        {
            return $"{RestController}";
        }

        private string GetCurrentUserForOutdatedApiUrl()
        {
            return "OutdatedApi";
        }

        private string GetCurrentUserAndSystemsUrl()
        {
            return "User/UserAndSystems";
        }

        private string GetUserOverviewAndBackupUrl(Guid systemId)
        {
            return $"System/{systemId}/{RestController}/OverviewAndBackup";
        }

        /// <summary>
        /// The current system id is interpolated directly, so with no system selected the segment
        /// is empty.
        /// </summary>
        private string GetOverviewUrl()
        {
            return $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/overview";
        }

        private string GetNotificationsForUserUrl(Guid userId)
        {
            return $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{userId}/notifications";
        }

        private string GetDetailsUrl(Guid userId)
        {
            // This is the same per-system ".../details" URL that GetDetailsForUserAsync caches
            // under, so removing this key clears that entry.
            return $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{userId}/details";
        }

        private string GetSystemsUrl()
        {
            return "User/systems";
        }

        /// <summary>
        /// Reads the app state's CurrentSystemId property rather than GetCurrentSystemId, and takes
        /// its Value, so a current system must be set.
        /// </summary>
        private string GetKeyBackupUrl(Guid userId)
        {
            return GetKeyBackupUrl(userId, this.appStateService.CurrentSystemId.Value);
        }

        /// <summary>
        /// The system-scoped form used both as request URL and cache key for key backups.
        /// </summary>
        private string GetKeyBackupUrl(Guid userId, Guid systemId)
        {
            return $"System/{systemId}/{RestController}/{userId}/backup";
        }

        /// <summary>
        /// The caller supplies the data access used on a cache miss. The result is cached under the
        /// per-system details URL, which the write methods here remove when they change the user.
        /// </summary>
        public async Task<UserDetailsDTO> GetDetailsForUserAsync(IDataAccess dataAccessGoodNature, Guid userId)
        {
            // Built the same way as GetDetailsUrl, so the Remove calls in the write methods clear
            // the entry cached here.
            var url = $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/{userId}/details";

            return await this.cachingService.GetAndUpdateAsync(
                url,
                () =>
                {
                    return dataAccessGoodNature.GetAsync<UserDetailsDTO>(url);
                }).ConfigureAwait(true);
        }
    }
}
