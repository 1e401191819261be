namespace callerio.biOnyx.Mobile.Core.LocalMode
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using callerio.biOnyx.Device.DeviceCommunication.Clients;
    using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetStoredAccessProperties;
    using callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken;
    using callerio.biOnyx.Device.DeviceCommunication.CommandsData.UpdateTokenList;
    using callerio.biOnyx.Mobile.Core.AppState;
    using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
    using callerio.biOnyx.Mobile.Core.PlatformServices;
    using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
    using callerio.biOnyx.Shared.Models.DTO.User;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using Xamarin.Essentials.Interfaces;

    /// <summary>
    /// The phone-side state of a local mode system. The device keeps the system as a file in its
    /// file store and the list of the tokens it accepts; every save writes both in one request.
    /// The phone keeps the last loaded system (in memory and under the serial numbers of its
    /// devices) and its access token per device serial number in secure storage.
    /// </summary>
    public sealed class StateSynchronizerLocalMode : IStateSynchronizer
    {
        /// <summary>
        /// Where the system lives in the device's file store.
        /// </summary>
        private const string SystemFileUri = "/localmode/system.json";

        private const string AccessTokenKeyPrefix = "LocalModeAccessToken_";
        private const string AccessTokenSerialsKey = "LocalModeAccessTokenSerials";
        private const string SystemCacheKeyPrefix = "LocalModeSystem_";

        private readonly IAppStateService appStateService;
        private readonly ISecureStorageService secureStorageService;
        private readonly IPreferenceStorageService preferenceStorageService;
        private readonly IDeviceInfo deviceInfo;
        private readonly ILogger<StateSynchronizerLocalMode> logger;

        private LocalModeSystem currentSystem;

        public StateSynchronizerLocalMode(
            IAppStateService appStateService,
            ISecureStorageService secureStorageService,
            IPreferenceStorageService preferenceStorageService,
            IDeviceInfo deviceInfo,
            ILogger<StateSynchronizerLocalMode> logger)
        {
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.secureStorageService = secureStorageService ?? throw new ArgumentNullException(nameof(secureStorageService));
            this.preferenceStorageService = preferenceStorageService ?? throw new ArgumentNullException(nameof(preferenceStorageService));
            this.deviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public Token AccessToken { get; private set; }

        /// <summary>
        /// The controller keeps the system; a combination reaches its fingers through the
        /// secondary connection.
        /// </summary>
        private IJsonRpcChannelClient SystemClient => this.appStateService.CurrentDeviceConnection?.JsonRpcClient
                                                      ?? throw new InvalidOperationException("No device is connected.");

        private IJsonRpcChannelClient AccessPropertyClient => (this.appStateService.CurrentDeviceConnection?.SecondaryDeviceDeviceConnection
                                                               ?? this.appStateService.CurrentDeviceConnection)?.JsonRpcClient
                                                              ?? throw new InvalidOperationException("No device is connected.");

        private string CurrentSerialNumber => this.appStateService.CurrentDeviceConnection?.SerialNumber;

        /// <summary>
        /// Takes the connected device that nobody owns yet: its first access token (all scopes)
        /// goes to this phone, and a new system with the calling user as its administrator is
        /// written to the device.
        /// </summary>
        public async Task InitializeAsync(string username, string additionalInfo, CancellationToken cancellationToken)
        {
            IssueTokenResult issueResult = await this.SystemClient.IssueTokenAsync(
                TokenType.AccessToken,
                new[] { IssueScope.Admin, IssueScope.AdministrateAccessProperties, IssueScope.UseAppFunction },
                null,
                cancellationToken).ConfigureAwait(false);

            var accessToken = new Token(issueResult.TokenId)
            {
                TokenType = TokenType.AccessToken,
                Value = issueResult.Token,
            };

            var localModeSystem = new LocalModeSystem(Guid.NewGuid())
            {
                SchemaVersion = LocalModeSystem.LatestSchemaVersion,
            };

            var user = new User(Guid.NewGuid())
            {
                Name = username,
                AdditionalInfo = additionalInfo ?? string.Empty,
                Role = UserRole.Administrator,
            };
            user.MobileClients.Add(new MobileClient(Guid.NewGuid())
            {
                DeviceName = this.deviceInfo.Name,
                DeviceType = this.deviceInfo.DeviceType.ToString(),
                AccessToken = new TokenReference(accessToken.TokenId),
            });
            localModeSystem.Users.Add(user);
            localModeSystem.AccessProperties.Add(new AccessProperty(Guid.NewGuid(), user.Id, AccessPropertyTypeEnum.Smartphone));

            await this.SetAccessTokenAsync(accessToken, cancellationToken).ConfigureAwait(false);
            await this.SaveAsync(localModeSystem, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Loads the system from the connected device and checks that it is the one this phone
        /// joined.
        /// </summary>
        public async Task InitializeExistingSystemAsync(Guid systemId, CancellationToken cancellationToken = default)
        {
            LocalModeSystem localModeSystem = await this.LoadAsync(true, cancellationToken).ConfigureAwait(false);

            if (localModeSystem.Id != systemId)
            {
                throw new LocalModeDataModelException($"The device keeps the system {localModeSystem.Id}, not {systemId}.");
            }
        }

        /// <summary>
        /// While no device is connected the system already loaded is returned; else it is read from
        /// the device, validated and kept (and, with saveData, also stored on the phone).
        /// </summary>
        public async Task<LocalModeSystem> LoadAsync(bool reload = false, CancellationToken cancellationToken = default, bool saveData = true)
        {
            if (this.AccessToken == null)
            {
                await this.LoadAccessTokenAsync(cancellationToken).ConfigureAwait(false);
            }

            if (!reload && this.currentSystem != null && this.appStateService.CurrentDeviceConnection?.JsonRpcClient == null)
            {
                return this.currentSystem;
            }

            var fileResult = await this.SystemClient.FileRequestAsync("GET", SystemFileUri, null, this.AccessToken?.Value, cancellationToken).ConfigureAwait(false);
            if (fileResult == null || fileResult.StatusCode != 200 || fileResult.Content == null)
            {
                throw new LocalModeDataModelException($"The device has no local mode system (status {fileResult?.StatusCode}).");
            }

            LocalModeSystem localModeSystem = Deserialize(fileResult.Content);
            localModeSystem.Validate();

            this.currentSystem = localModeSystem;
            if (saveData)
            {
                this.StoreOnPhone(localModeSystem);
            }

            return localModeSystem;
        }

        /// <summary>
        /// The system loaded last, else the copy stored on the phone for the connected device;
        /// null when there is neither.
        /// </summary>
        public async Task<LocalModeSystem> LoadFromCacheAsync(CancellationToken cancellationToken = default)
        {
            if (this.AccessToken == null)
            {
                await this.LoadAccessTokenAsync(cancellationToken).ConfigureAwait(false);
            }

            if (this.currentSystem == null && !string.IsNullOrEmpty(this.CurrentSerialNumber))
            {
                string json = this.preferenceStorageService.GetPreference(SystemCacheKeyPrefix + this.CurrentSerialNumber, null);
                if (!string.IsNullOrEmpty(json))
                {
                    this.currentSystem = Deserialize(Encoding.UTF8.GetBytes(json));
                }
            }

            return this.currentSystem;
        }

        /// <summary>
        /// Validates the system, writes it to the device together with the tokens it allows (and
        /// the new scopes of tokens whose scopes change), then keeps it on the phone.
        /// </summary>
        public async Task SaveAsync(LocalModeSystem localModeSystem, CancellationToken cancellationToken = default)
        {
            if (localModeSystem == null)
            {
                throw new ArgumentNullException(nameof(localModeSystem));
            }

            try
            {
                await this.WriteAsync(localModeSystem, cancellationToken).ConfigureAwait(false);
            }
            catch when (ReferenceEquals(localModeSystem, this.currentSystem))
            {
                // A change that was not saved leaves the kept system: the next load reads the
                // system from the device again.
                this.currentSystem = null;
                throw;
            }

            this.currentSystem = localModeSystem;
            this.StoreOnPhone(localModeSystem);
        }

        private async Task WriteAsync(LocalModeSystem localModeSystem, CancellationToken cancellationToken)
        {
            localModeSystem.Validate();

            var tokenReferences = localModeSystem.Users
                .SelectMany(u => u.MobileClients.Select(m => m.AccessToken).Append(u.RecoveryToken).Append(u.InvitationToken))
                .Where(t => t != null)
                .ToList();
            string[] allowList = tokenReferences.Select(t => t.TokenId).Distinct().ToArray();
            ReEvalutionListEntry[] reevaluationList = tokenReferences
                .Where(t => t.NewScopes != null && t.NewScopes.Count > 0)
                .Select(t => new ReEvalutionListEntry { TokenId = t.TokenId, Scopes = t.NewScopes.ToArray() })
                .ToArray();

            var (fileResult, tokenListUpdated) = await this.SystemClient.FileRequestAndUpdateTokenListAsync(
                "PUT",
                SystemFileUri,
                Serialize(localModeSystem),
                allowList,
                reevaluationList,
                this.AccessToken?.Value,
                cancellationToken).ConfigureAwait(false);

            if (fileResult == null || fileResult.StatusCode >= 300 || !tokenListUpdated)
            {
                throw new LocalModeDataModelException($"The device did not take the local mode system (status {fileResult?.StatusCode}, token list updated: {tokenListUpdated}).");
            }
        }

        /// <summary>
        /// Brings the system in line with the device: credentials the device no longer holds leave
        /// the system, credentials the system does not know leave the device, and tokens that were
        /// exchanged on another phone are followed to their new access tokens. Saves when anything
        /// changed.
        /// </summary>
        public async Task SynchronizeAsync(LocalModeSystem localModeSystem, CancellationToken cancellationToken = default)
        {
            if (localModeSystem == null)
            {
                throw new ArgumentNullException(nameof(localModeSystem));
            }

            string authToken = this.GetAccessToken().Value;
            bool changed = false;

            GetStoredAccessPropertiesResponseDto storedAccessProperties = await this.AccessPropertyClient.GetStoredAccessPropertiesAsync(authToken, cancellationToken).ConfigureAwait(false);

            var accessPropertiesToKeep = this.SelectAccessPropertiesForDatamodel(storedAccessProperties, localModeSystem).ToHashSet();
            if (accessPropertiesToKeep.Count != localModeSystem.AccessProperties.Count)
            {
                localModeSystem.AccessProperties = accessPropertiesToKeep;
                changed = true;
            }

            var accessPropertyIdsToDelete = this.SelectAccessPropertyIdsForDevice(storedAccessProperties, localModeSystem).ToList();
            if (accessPropertyIdsToDelete.Count > 0)
            {
                await this.AccessPropertyClient.DeleteAccessPropertiesAsync(accessPropertyIdsToDelete, authToken, cancellationToken).ConfigureAwait(false);
            }

            Dictionary<string, string> replaceList = await this.SystemClient.GetReplaceListAsync(authToken, cancellationToken).ConfigureAwait(false);
            if (replaceList != null && replaceList.Count > 0)
            {
                changed |= FollowReplacedTokens(localModeSystem, replaceList);
            }

            if (changed)
            {
                await this.SaveAsync(localModeSystem, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Forgets the loaded system and the access token of the connection it came from; the
        /// copies stored on the phone stay.
        /// </summary>
        public void ClearCache()
        {
            this.currentSystem = null;
            this.AccessToken = null;
        }

        /// <summary>
        /// Loads the stored access token of the connected device and makes it the current one.
        /// </summary>
        public async Task<Token> LoadAccessTokenAsync(CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(this.CurrentSerialNumber))
            {
                return this.AccessToken;
            }

            Token token = await this.LoadAccessTokenAsync(this.CurrentSerialNumber, cancellationToken).ConfigureAwait(false);
            if (token != null)
            {
                this.AccessToken = token;
            }

            return this.AccessToken;
        }

        public async Task<Token> LoadAccessTokenAsync(string serialNumber, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return null;
            }

            string serializedToken = await this.secureStorageService.GetAsync(AccessTokenKeyPrefix + serialNumber).ConfigureAwait(false);

            return string.IsNullOrEmpty(serializedToken) ? null : Token.DeserializeToken(serializedToken);
        }

        public bool RemoveAccessToken(string serialNumber = null)
        {
            var storedSerials = this.GetAccessTokenSerials();
            var serialsToRemove = serialNumber == null ? storedSerials.ToList() : new List<string> { serialNumber };

            bool removed = false;
            foreach (var serial in serialsToRemove)
            {
                removed |= this.secureStorageService.Remove(AccessTokenKeyPrefix + serial);
                storedSerials.Remove(serial);
            }

            this.preferenceStorageService.SetPreferenceByValue(AccessTokenSerialsKey, JsonConvert.SerializeObject(storedSerials));

            if (serialNumber == null || serialNumber == this.CurrentSerialNumber)
            {
                this.AccessToken = null;
            }

            return removed;
        }

        /// <summary>
        /// Makes the token the current one and stores it for the connected device and for every
        /// device the token names (its issuer and associated devices).
        /// </summary>
        public async Task SetAccessTokenAsync(Token newAccessToken, CancellationToken cancellationToken)
        {
            this.AccessToken = newAccessToken ?? throw new ArgumentNullException(nameof(newAccessToken));

            var serials = new HashSet<string>(StringComparer.Ordinal);
            if (!string.IsNullOrEmpty(this.CurrentSerialNumber))
            {
                serials.Add(this.CurrentSerialNumber);
            }

            string issuer = newAccessToken.GetIss();
            if (!string.IsNullOrEmpty(issuer))
            {
                serials.Add(issuer);
            }

            foreach (var associatedDevice in newAccessToken.GetAssDevs() ?? Enumerable.Empty<string>())
            {
                serials.Add(associatedDevice);
            }

            string serializedToken = newAccessToken.Serialize();
            var storedSerials = this.GetAccessTokenSerials();
            foreach (var serial in serials)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await this.secureStorageService.SetAsync(AccessTokenKeyPrefix + serial, serializedToken).ConfigureAwait(false);
                storedSerials.Add(serial);
            }

            this.preferenceStorageService.SetPreferenceByValue(AccessTokenSerialsKey, JsonConvert.SerializeObject(storedSerials));
        }

        /// <summary>
        /// The user holding the token: as the access token of one of their phones, or as their
        /// recovery or invitation token; null when nobody holds it.
        /// </summary>
        public User GetUser(LocalModeSystem localModeSystem, Token token)
        {
            if (localModeSystem == null || token == null)
            {
                return null;
            }

            return localModeSystem.Users.FirstOrDefault(u =>
                u.MobileClients.Any(m => m.AccessToken?.TokenId == token.TokenId)
                || u.RecoveryToken?.TokenId == token.TokenId
                || u.InvitationToken?.TokenId == token.TokenId);
        }

        /// <summary>
        /// Keeps every credential that is not enrolled yet and every enrolled one the device still
        /// holds.
        /// </summary>
        public IEnumerable<AccessProperty> SelectAccessPropertiesForDatamodel(GetStoredAccessPropertiesResponseDto accessPropertiesResponseDto, LocalModeSystem localModeSystem)
        {
            var storedIds = new HashSet<Guid>(accessPropertiesResponseDto?.AccessPropertyIds ?? Array.Empty<Guid>());

            return localModeSystem.AccessProperties.Where(ap => ap.Enrolled != true || storedIds.Contains(ap.Id));
        }

        /// <summary>
        /// The credentials the device holds that the system does not know.
        /// </summary>
        public IEnumerable<Guid> SelectAccessPropertyIdsForDevice(GetStoredAccessPropertiesResponseDto accessPropertiesResponseDto, LocalModeSystem localModeSystem)
        {
            var knownIds = new HashSet<Guid>(localModeSystem.AccessProperties.Select(ap => ap.Id));

            return (accessPropertiesResponseDto?.AccessPropertyIds ?? Array.Empty<Guid>()).Where(id => !knownIds.Contains(id));
        }

        /// <summary>
        /// A system written by an older app has an older schema and is read again in full.
        /// </summary>
        public bool IsDataModelOutDated(LocalModeSystem localModeSystem)
        {
            return localModeSystem == null || localModeSystem.SchemaVersion != LocalModeSystem.LatestSchemaVersion;
        }

        /// <summary>
        /// Writes the system kept on the phone back to the device, replacing a copy there that did
        /// not validate.
        /// </summary>
        public async Task RepairDataModelFromCacheAsync(CancellationToken cancellationToken = default)
        {
            LocalModeSystem localModeSystem = await this.LoadFromCacheAsync(cancellationToken).ConfigureAwait(false);
            if (localModeSystem == null)
            {
                this.logger.LogWarning("No local mode system on the phone to repair the device's copy with.");
                return;
            }

            await this.SaveAsync(localModeSystem, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// A recovery or invitation token that was exchanged becomes the access token of the
        /// user's phone; an access token that was replaced is followed to the new one.
        /// </summary>
        private static bool FollowReplacedTokens(LocalModeSystem localModeSystem, IReadOnlyDictionary<string, string> replaceList)
        {
            bool changed = false;
            foreach (var user in localModeSystem.Users)
            {
                foreach (var mobileClient in user.MobileClients.Where(m => m.AccessToken != null && replaceList.ContainsKey(m.AccessToken.TokenId)))
                {
                    mobileClient.AccessToken = new TokenReference(replaceList[mobileClient.AccessToken.TokenId]) { NewScopes = mobileClient.AccessToken.NewScopes };
                    changed = true;
                }

                foreach (var usedToken in new[] { user.RecoveryToken, user.InvitationToken }.Where(t => t != null && replaceList.ContainsKey(t.TokenId)))
                {
                    var mobileClient = user.MobileClients.FirstOrDefault();
                    if (mobileClient != null)
                    {
                        mobileClient.AccessToken = new TokenReference(replaceList[usedToken.TokenId]);
                    }

                    if (ReferenceEquals(usedToken, user.RecoveryToken))
                    {
                        user.RecoveryToken = null;
                    }
                    else
                    {
                        user.InvitationToken = null;
                    }

                    changed = true;
                }
            }

            return changed;
        }

        private void StoreOnPhone(LocalModeSystem localModeSystem)
        {
            string json = Encoding.UTF8.GetString(Serialize(localModeSystem));
            var serials = localModeSystem.Devices.Select(d => d.Id).Append(this.CurrentSerialNumber).Where(s => !string.IsNullOrEmpty(s)).Distinct();
            foreach (var serial in serials)
            {
                this.preferenceStorageService.SetPreferenceByValue(SystemCacheKeyPrefix + serial, json);
            }
        }

        private HashSet<string> GetAccessTokenSerials()
        {
            string json = this.preferenceStorageService.GetPreference(AccessTokenSerialsKey, null);

            return string.IsNullOrEmpty(json)
                ? new HashSet<string>(StringComparer.Ordinal)
                : new HashSet<string>(JsonConvert.DeserializeObject<List<string>>(json), StringComparer.Ordinal);
        }

        private static byte[] Serialize(LocalModeSystem localModeSystem)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(localModeSystem));
        }

        private static LocalModeSystem Deserialize(byte[] content)
        {
            return JsonConvert.DeserializeObject<LocalModeSystem>(Encoding.UTF8.GetString(content))
                   ?? throw new LocalModeDataModelException("The local mode system could not be read.");
        }
    }
}
