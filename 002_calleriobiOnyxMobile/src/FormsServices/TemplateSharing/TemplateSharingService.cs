/*
 * Keeps the encrypted key tables of access property templates in step across the systems a user
 * can reach. It fetches all templates from the backend and checks, per template, whether the
 * owning system's keys and the current system's keys are in its key table. When only one side has
 * them, it adds an entry for the other side, then extends the table to the user's other systems
 * that have a key on the device. Only changed templates are base64-encoded and sent back in one
 * update request. The owning-system key provider is a shared field, initialized again on each
 * update before any table is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Security.EndToEnd;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.AccessPropertySharing;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Shared.Models.DTO.AccessPropertySharing;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Shared.Models.Encryption;
using callerio.biOnyx.Shared.Models.Encryption.BlobEncrypter;
using callerio.biOnyx.Shared.Models.Encryption.Enricher;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.FormsServices.TemplateSharing
{
    public class TemplateSharingService : ITemplateSharingService
    {
        private readonly ILoggerFactory loggerFactory;
        private readonly ILogger<ITemplateSharingService> logger;
        private readonly IServiceClientProvider<IAccessPropertySharingServiceClient> templateSharingClientProvider;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly Func<IAppStateService> appStateService;
        private readonly ISystemKeyHandlingService systemKeyHandlingService;
        private readonly IGetSystemKeyOnDeviceService getSystemKeyOnDeviceService;

        /// <summary>
        /// Read from the provider on every access rather than cached, so each call uses whatever
        /// client the provider holds at that moment.
        /// </summary>
        private IAccessPropertySharingServiceClient templateSharingServiceClient => templateSharingClientProvider.ServiceClient;

        private IUserServiceClient userClient => userClientProvider.ServiceClient;

        /// <summary>
        /// Built once in the constructor and initialized for the given owning system in each
        /// update, then also used by the additional-systems step to decrypt entries.
        /// </summary>
        private readonly SystemKeyProvider owningSystemKeyProvider;

        public TemplateSharingService(ILoggerFactory loggerFactory,
            IServiceClientProvider<IAccessPropertySharingServiceClient> templateSharingClientProvider,
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            ISystemKeyHandlingService systemKeyHandlingService,
            IGetSystemKeyOnDeviceService getSystemKeyOnDeviceService,
            Func<IAppStateService> appStateService, ILogger<ITemplateSharingService> logger)
        {
            this.templateSharingClientProvider = templateSharingClientProvider ?? throw new ArgumentNullException(nameof(templateSharingClientProvider));
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.systemKeyHandlingService = systemKeyHandlingService ?? throw new ArgumentNullException(nameof(systemKeyHandlingService));
            this.getSystemKeyOnDeviceService = getSystemKeyOnDeviceService ?? throw new ArgumentNullException(nameof(getSystemKeyOnDeviceService));
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            owningSystemKeyProvider = new SystemKeyProvider(getSystemKeyOnDeviceService, appStateService, loggerFactory.CreateLogger<SystemKeyProvider>());
        }

        /// <summary>
        /// Any exception from the update is logged and swallowed, so callers see a completed task
        /// even when nothing was written.
        /// </summary>
        public async Task UpdateAccessPropertyTemplatesAsync(Guid owingSystem, Guid currentSystem)
        {
            try
            {
                await AddSystemKeyToAccessPropertyTemplateAsync(owingSystem, currentSystem).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Access Property template update failed due to unrecognized error");
            }
        }

        /// <summary>
        /// Every path that does not throw returns true, including a failed fetch or a rejected
        /// write.
        /// </summary>
        private async Task<bool> AddSystemKeyToAccessPropertyTemplateAsync(Guid owningSystem, Guid currentSystem)
        {
            // Unlike the owning provider, the current-system provider is created fresh for each
            // update.
            var currentSystemKeyProvider = new SystemKeyProvider(getSystemKeyOnDeviceService, appStateService, loggerFactory.CreateLogger<SystemKeyProvider>());
            await owningSystemKeyProvider.InitKeyProviderAsync(owningSystem).ConfigureAwait(true);
            await currentSystemKeyProvider.InitKeyProviderAsync(currentSystem).ConfigureAwait(true);
            var templates = await templateSharingServiceClient.GetAccessPropertyTemplateDataAsync().ConfigureAwait(true);
            // Both results go on to the loop; if there are no entries, nothing is sent.
            if (templates.Result is ApSharingResult.Success or ApSharingResult.NoTemplatesFound)
            {
                var updatedEntries = new List<TranscodeEntryDto>();
                foreach (TranscodeEntryDto template in templates.Entries)
                {
                    // Cases: only the owning system's keys are found, so its entry is decrypted
                    // and re-encrypted for the current system. Only the current system's keys are
                    // found, so the reverse happens. Both systems are the same and have keys, so
                    // only additional systems are checked. In any other case the template is left
                    // alone. When the two IDs are equal, both checks give the same answer, so the
                    // first two branches cannot apply.
                    bool hasKeysInKeyTableOwningSystem = HasKeysInKeyTable(template, owningSystemKeyProvider);
                    bool hasKeysInKeyTable = HasKeysInKeyTable(template, currentSystemKeyProvider);
                    if (hasKeysInKeyTableOwningSystem &&
                        !hasKeysInKeyTable)
                    {
                        byte[] updatedBlob =
                            AddKeyToKeyTable(template, owningSystemKeyProvider, currentSystemKeyProvider);
                        (_, updatedBlob) = await AddSystemKeysOfAdditionalSystemsAsync(owningSystem, currentSystem,
                            updatedBlob).ConfigureAwait(true);
                        // The stored key table is replaced by the updated blob, re-encoded as
                        // base64 under the same ApId.
                        updatedEntries.Add(new TranscodeEntryDto { ApId = template.ApId, RawDict = Convert.ToBase64String(updatedBlob) });
                    }
                    else if (!hasKeysInKeyTableOwningSystem &&
                             hasKeysInKeyTable)
                    {
                        // After this step the table holds an owning-system entry, so the following
                        // step can decrypt with the owning provider.
                        byte[] updatedBlob =
                            AddKeyToKeyTable(template, currentSystemKeyProvider, owningSystemKeyProvider);
                        (_, updatedBlob) = await AddSystemKeysOfAdditionalSystemsAsync(owningSystem, currentSystem,
                            updatedBlob).ConfigureAwait(true);
                        updatedEntries.Add(new TranscodeEntryDto { ApId = template.ApId, RawDict = Convert.ToBase64String(updatedBlob) });
                    }
                    else if(hasKeysInKeyTableOwningSystem && owningSystem == currentSystem)
                    {
                        (bool updated, byte[] updatedBlob) =
                            await AddSystemKeysOfAdditionalSystemsAsync(owningSystem, currentSystem,
                                    Convert.FromBase64String(template.RawDict))
                                .ConfigureAwait(true);
                        // The template is sent only if at least one additional system received an
                        // entry.
                        if (updated)
                        {
                            updatedEntries.Add(new TranscodeEntryDto { ApId = template.ApId, RawDict = Convert.ToBase64String(updatedBlob) });
                        }
                    }
                }

                // The backend is called only when at least one template changed.
                if (updatedEntries.Any())
                {
                    var request = new ApSharingUpdateRequestDto
                    {
                        Result = ApSharingResult.Success, Entries = updatedEntries, OwningSystem = owningSystem,
                        CurrentSystem = currentSystem
                    };
                    var result =
                        await templateSharingServiceClient.SetAccessPropertyTemplateDataAsync(request).ConfigureAwait(true);
                    // A non-success result is only logged, so the changed tables are lost until a
                    // later update recomputes them.
                    if (result != ApSharingResult.Success)
                    {
                        logger.LogWarning("Access Property templates could not be written to backend");
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Goes through the user's systems, skipping the owning and current ones and any without a
        /// system key on the device. For each remaining system whose keys are not yet in the table,
        /// it adds an entry decrypted with the owning provider. The blob is threaded through the
        /// loop, so each addition builds on the previous one, and the flag reports whether any was
        /// made.
        /// </summary>
        private async Task<(bool updated, byte[] updatedBlob)> AddSystemKeysOfAdditionalSystemsAsync(Guid owingSystem, Guid currentSystem,
            byte[] blobToUpdate)
        {
            var updateDone = false;
            byte[] updatedBlob = blobToUpdate;
            IEnumerable<UserSystemDTO> userSystems = await userClient.GetSystemsForCurrentUserAsync(false).ConfigureAwait(true);
            foreach (UserSystemDTO system in userSystems)
            {
                if (system.SystemId != owingSystem && system.SystemId != currentSystem)
                {
                    if (await systemKeyHandlingService.HasSystemKeyAsync(system.SystemId).ConfigureAwait(true))
                    {
                        var systemKeyProvider = new SystemKeyProvider(getSystemKeyOnDeviceService, appStateService, loggerFactory.CreateLogger<SystemKeyProvider>());
                        await systemKeyProvider.InitKeyProviderAsync(system.SystemId).ConfigureAwait(true);

                        bool hasKeysInKeyTableOwningSystem = HasKeysInKeyTable(updatedBlob, owningSystemKeyProvider);
                        bool hasKeysInKeyTable = HasKeysInKeyTable(updatedBlob, systemKeyProvider);
                        // An entry is added only if the owning system can decrypt the table and
                        // this system has no entry yet, so repeated runs do not add duplicates.
                        if (hasKeysInKeyTableOwningSystem && !hasKeysInKeyTable)
                        {
                            updateDone = true;
                            updatedBlob =
                                AddKeyToKeyTable(updatedBlob, owningSystemKeyProvider,
                                    systemKeyProvider);
                        }
                    }
                }
            }

            return (updateDone, updatedBlob);
        }

        private byte[] AddKeyToKeyTable(TranscodeEntryDto template, SystemKeyProvider keyDecryptionProvider, SystemKeyProvider keyEncryptionProvider)
        {
            return AddKeyToKeyTable(Convert.FromBase64String(template.RawDict), keyDecryptionProvider,
                keyEncryptionProvider);
        }

        /// <summary>
        /// The enricher decrypts the existing key with the first provider, and the encrypter wraps
        /// it with the second. The returned table includes the new entry.
        /// </summary>
        private byte[] AddKeyToKeyTable(byte[] keyTable, SystemKeyProvider keyDecryptionProvider, SystemKeyProvider keyEncryptionProvider)
        {
            var enricher = new CryptoEnricher(keyDecryptionProvider, 
                EncryptionDataProvider.CreateForTemplate(string.Empty), loggerFactory.CreateLogger<CryptoEnricher>());
            var encrypter = new AesBlobEncrypter(keyEncryptionProvider,
                EncryptionDataProvider.CreateForTemplate(string.Empty));
            return enricher.AddKeyToKeyTable(keyTable, encrypter);
        }

        private bool HasKeysInKeyTable(TranscodeEntryDto template, SystemKeyProvider keyProvider)
        {
            return HasKeysInKeyTable(Convert.FromBase64String(template.RawDict), keyProvider);
        }

        /// <summary>
        /// Compares the hash of every key the provider knows against the table and returns true on
        /// the first match. A provider with no keys always yields false.
        /// </summary>
        private bool HasKeysInKeyTable(byte[] keyTable, SystemKeyProvider keyProvider)
        {
            foreach (int entryKey in keyProvider.GetAllEncryptionsKey().ToArray())
            {
                byte[] entryKeyHash = keyProvider.GetEncryptionKeyHash(entryKey);
                if (CryptoEnricherBlobHelper.IsKeyInKeyTable(keyTable, entryKeyHash))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
