using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.Security.ClientSecret;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Invitation;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Shared.Encryption;
using callerio.biOnyx.Shared.Models.DTO.Invitation;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SkiaSharp;
using SkiaSharp.QrCode.Image;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace callerio.biOnyx.Mobile.FormsServices.Invitation
{
    /// <summary>
    /// Creates invitations and moves system keys between users through them. The invitation code
    /// (five groups of four letters or digits) is the password: together with the invitation id it
    /// gives the key the system keys are encrypted with, so the cloud never sees them in plain form.
    /// </summary>
    public class InvitationService : IInvitationService
    {
        private const string CodeAlphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private const int CodeGroups = 5;
        private const int CodeGroupLength = 4;
        private const int KeyDerivationIterations = 10000;
        private const int KeyLength = 32;
        private const int QrCodeImageSize = 512;

        private static readonly Regex PlusModeCodePattern = new Regex("^[A-Z0-9]{4}(-?[A-Z0-9]{4}){4}$", RegexOptions.Compiled);

        private readonly IServiceClientProvider<IInvitationServiceClient> invitationClientProvider;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly ISystemKeyHandlingService systemKeyHandlingService;
        private readonly IClientSecretHandlingService clientSecretHandlingService;
        private readonly IShare share;
        private readonly IEmail email;
        private readonly IFileSystem fileSystem;
        private readonly ILogger<InvitationService> logger;

        private IInvitationServiceClient InvitationClient => invitationClientProvider.ServiceClient;
        private IUserServiceClient UserClient => userClientProvider.ServiceClient;

        public InvitationService(IServiceClientProvider<IInvitationServiceClient> invitationClientProvider,
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            ISystemKeyHandlingService systemKeyHandlingService,
            IClientSecretHandlingService clientSecretHandlingService,
            IShare share,
            IEmail email,
            IFileSystem fileSystem,
            ILogger<InvitationService> logger)
        {
            this.invitationClientProvider = invitationClientProvider ?? throw new ArgumentNullException(nameof(invitationClientProvider));
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.systemKeyHandlingService = systemKeyHandlingService ?? throw new ArgumentNullException(nameof(systemKeyHandlingService));
            this.clientSecretHandlingService = clientSecretHandlingService ?? throw new ArgumentNullException(nameof(clientSecretHandlingService));
            this.share = share ?? throw new ArgumentNullException(nameof(share));
            this.email = email ?? throw new ArgumentNullException(nameof(email));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// A new random code, grouped with dashes ("ABCD-EFGH-…"), and the key it gives for this
        /// invitation id.
        /// </summary>
        public (string shortInvitationCode, byte[]) GenerateInvitationKey(Guid invitationId)
        {
            var groups = new List<string>();
            for (int group = 0; group < CodeGroups; group++)
            {
                var characters = new char[CodeGroupLength];
                for (int i = 0; i < CodeGroupLength; i++)
                {
                    characters[i] = CodeAlphabet[RandomNumberGenerator.GetInt32(CodeAlphabet.Length)];
                }

                groups.Add(new string(characters));
            }

            var code = string.Join("-", groups);
            return (code, DeriveInvitationKey(code, invitationId));
        }

        public Task<SysKey> DecryptSystemKeyAsync(List<InvitationSystemKeyDTO> list, string invitationKey)
        {
            var key = Convert.FromBase64String(invitationKey);
            return Task.Run(() => DecryptSystemKey(list, key));
        }

        public Task<SysKey> DecryptSystemKeyAsync(List<InvitationSystemKeyDTO> list, string password, Guid invitationId)
        {
            return Task.Run(() => DecryptSystemKey(list, DeriveInvitationKey(password, invitationId)));
        }

        public InvitationSystemKeyDTO EncrpytSysKey(SysKey systemKey, byte[] invitationKey)
        {
            var plain = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(systemKey));
            return new InvitationSystemKeyDTO
            {
                EncryptedSystemKey = Convert.ToBase64String(AesGcmEncrypter.AesGcmEncrypt(plain, invitationKey)),
            };
        }

        /// <summary>
        /// One entry per key of the system key, each encrypted on its own.
        /// </summary>
        public List<InvitationSystemKeyDTO> EncrpytAllSysKey(SysKey systemKey, byte[] invitationKey)
        {
            return systemKey.Keys
                .Select(detail => EncrpytSysKey(new SysKey { Keys = new List<SysKeyDetail> { detail } }, invitationKey))
                .ToList();
        }

        /// <summary>
        /// Checks the invitation for this phone and decrypts its system keys with the code before
        /// accepting it, so a wrong code leaves the invitation open. The keys are then kept on the
        /// phone and in the cloud backup, and the invitation's notification is removed.
        /// </summary>
        /// <exception cref="InvitationException">The cloud refused the invitation.</exception>
        public async Task<Guid> HandleAcceptInvitationAsync(Guid invitationId, string password)
        {
            var clientId = await GetClientIdAsync().ConfigureAwait(true);

            var verification = await InvitationClient.VerifyInvitationAsync(invitationId, clientId).ConfigureAwait(true);
            ThrowWhenNotAccepted(verification, "verifying");

            var sysKey = await DecryptSystemKeyAsync(verification.EncryptedSysKeys ?? new List<InvitationSystemKeyDTO>(), password, invitationId).ConfigureAwait(true);

            var result = await InvitationClient.AcceptInvitationAsync(invitationId, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, clientId).ConfigureAwait(true);
            ThrowWhenNotAccepted(result, "accepting");

            if (sysKey.Keys.Count > 0)
            {
                await systemKeyHandlingService.SaveSysKeyToStorageAndCloudAsync(sysKey, result.SystemId).ConfigureAwait(true);
            }

            await DeleteNotificationAsync(invitationId).ConfigureAwait(true);
            UserClient.InvalidateCurrentUserCache();

            return result.SystemId;
        }

        /// <summary>
        /// After a joined system was chosen, the current user's cached data (its systems and roles)
        /// is read again.
        /// </summary>
        public void PostSystemChooseAction()
        {
            UserClient.InvalidateCurrentUserCache();
            UserClient.InvalidateOverviewCache();
        }

        /// <summary>
        /// The id this phone is registered with in the cloud; invitations are encrypted for it.
        /// </summary>
        public async Task<string> GetClientIdAsync()
        {
            var client = await clientSecretHandlingService.LoadOrCreateClientSecretAsync().ConfigureAwait(true);
            return client.DeviceId;
        }

        /// <summary>
        /// Hands the code to the invited person: by mail to the invited address, or through the
        /// share sheet when asked or when the phone has no mail app.
        /// </summary>
        public async Task ShareInvitationAsync(string password, string invitationEmailAddress, bool useShareSheetInsteadOfEmail = false)
        {
            var subject = Translations.ShareInvitationCode;
            var text = $"{Translations.InvitationCodeColon} {password}";

            if (!useShareSheetInsteadOfEmail)
            {
                try
                {
                    await email.ComposeAsync(new EmailMessage
                    {
                        Subject = subject,
                        Body = text,
                        To = new List<string> { invitationEmailAddress },
                    }).ConfigureAwait(true);
                    return;
                }
                catch (FeatureNotSupportedException e)
                {
                    logger.LogInformation(e, "No mail app, the invitation code goes to the share sheet");
                }
            }

            await share.RequestAsync(new ShareTextRequest
            {
                Title = subject,
                Subject = subject,
                Text = text,
            }).ConfigureAwait(true);
        }

        public async Task ShareInvitationAsImageAndSharesheetAsync(string password, string fileName = "tempinvitationqr.png")
        {
            var path = Path.Combine(fileSystem.CacheDirectory, fileName);
            using (var stream = File.Create(path))
            {
                new QrCode(password, new Vector2Slim(QrCodeImageSize, QrCodeImageSize), SKEncodedImageFormat.Png)
                    .GenerateImage(stream, false);
            }

            await share.RequestAsync(new ShareFileRequest(Translations.ShareQrCode, new ShareFile(path))).ConfigureAwait(true);
        }

        public async Task ShareFileToSharesheetAsync(string title, string content, string fileName)
        {
            var path = Path.Combine(fileSystem.CacheDirectory, fileName);
            await File.WriteAllTextAsync(path, content).ConfigureAwait(true);

            await share.RequestAsync(new ShareFileRequest(title, new ShareFile(path))).ConfigureAwait(true);
        }

        public async Task CancelInvitationAndDeleteNotificationAsync(Guid invitationId)
        {
            await InvitationClient.CancelInvitationAsync(invitationId).ConfigureAwait(true);
            await DeleteNotificationAsync(invitationId).ConfigureAwait(true);
        }

        /// <summary>
        /// An empty title and text for an invitation that was not refused.
        /// </summary>
        public (string Title, string Text) GetErrorMessage(InvitationException invitationException)
        {
            switch (invitationException.ErrorStatus)
            {
                case AcceptInvitationStatus.None:
                    return (string.Empty, string.Empty);
                case AcceptInvitationStatus.WrongEmail:
                    return (Translations.InvitationAcceptErrorWrongEmailTitle, Translations.InvitationAcceptErrorWrongEmailMessage);
                case AcceptInvitationStatus.TooManyForeignSystems:
                    return (Translations.MaximumNumberOfInvitationsReachedTitle, Translations.MaximumNumberOfInvitationsReachedMessage);
                default:
                    return (Translations.InvitationAcceptErrorTitle, Translations.InvitationAcceptErrorMessage);
            }
        }

        public Task<IEnumerable<InvitationDTO>> GetAllPendingInvitationsAsync()
        {
            return InvitationClient.GetAllPendingInvitationsForUserAsync();
        }

        /// <summary>
        /// Encrypts the system's keys with a new code and sends the invitation. Returns the code,
        /// or null when the cloud takes no more invitations.
        /// </summary>
        public async Task<string> HandleNewInvitationAsync(Guid currentSystem, InviteUserDTO invitedUser)
        {
            invitedUser.InvitationId ??= Guid.NewGuid();
            var (code, key) = GenerateInvitationKey(invitedUser.InvitationId.Value);

            var sysKey = await systemKeyHandlingService.GetSystemKeyAsync(currentSystem).ConfigureAwait(true);
            invitedUser.EncryptedSysKeys = EncrpytAllSysKey(sysKey, key);

            var result = await InvitationClient.SendInvitationSecureAsync(invitedUser).ConfigureAwait(true);
            return string.IsNullOrEmpty(result) ? null : code;
        }

        /// <summary>
        /// Removes the current user's notifications whose tag holds the id. False when none was
        /// removed or they could not be read.
        /// </summary>
        public async Task<bool> DeleteNotificationAsync(Guid invitationId, string idNotificationTag = "invitationId")
        {
            try
            {
                var currentUser = await UserClient.GetCurrentUserAsync().ConfigureAwait(true);
                var userId = currentUser.UserObjectId ?? currentUser.UserId;
                var notifications = await UserClient.GetNotificationsForUserAsync(userId, refresh: true).ConfigureAwait(true);

                var matching = notifications
                    .Where(n => n.Properties != null
                                && n.Properties.TryGetValue(idNotificationTag, out var id)
                                && Guid.TryParse(id, out var parsed)
                                && parsed == invitationId)
                    .ToList();

                foreach (var notification in matching)
                {
                    await UserClient.DeleteNotificationForUserAsync(userId, notification.Id).ConfigureAwait(true);
                }

                return matching.Count > 0;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Cannot delete the notification of invitation {InvitationId}", invitationId);
                return false;
            }
        }

        /// <summary>
        /// The systems of the current user that another user owns.
        /// </summary>
        public async Task<IEnumerable<UserSystemDTO>> GetForeignSystemsAsync()
        {
            var currentUser = await UserClient.GetCurrentUserAsync().ConfigureAwait(true);
            var systems = await UserClient.GetSystemsForCurrentUserAsync(true).ConfigureAwait(true);
            return systems.Where(s => s.SystemId != currentUser.OwnSystemId).ToList();
        }

        public OnboardingMode GetOnboardingModeFromInvitationCode(string invitationCode)
        {
            if (IsPlusModeInvitationCode(invitationCode))
            {
                return OnboardingMode.BionyxMode;
            }

            if (IsLocalModeInvitationCode(invitationCode))
            {
                return OnboardingMode.Localmode;
            }

            return OnboardingMode.NotSet;
        }

        /// <summary>
        /// A code of the cloud: five groups of four letters or digits, with or without dashes.
        /// </summary>
        public bool IsPlusModeInvitationCode(string invitationCode)
        {
            return !string.IsNullOrWhiteSpace(invitationCode)
                   && PlusModeCodePattern.IsMatch(invitationCode.Trim().ToUpperInvariant());
        }

        /// <summary>
        /// A code of a device in local mode: an invitation token it issued.
        /// </summary>
        public bool IsLocalModeInvitationCode(string invitationCode)
        {
            if (string.IsNullOrWhiteSpace(invitationCode))
            {
                return false;
            }

            try
            {
                return Token.DeserializeToken(invitationCode.Trim()).TokenType == TokenType.InvitationToken;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// PBKDF2 over the code (dashes and spaces dropped, upper case) with the id as salt.
        /// </summary>
        private static byte[] DeriveInvitationKey(string password, Guid invitationId)
        {
            var normalized = new string(password.Where(c => c != '-' && !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();
            return Rfc2898DeriveBytes.Pbkdf2(normalized, invitationId.ToByteArray(), KeyDerivationIterations, HashAlgorithmName.SHA256, KeyLength);
        }

        /// <summary>
        /// Joins the keys of all entries; throws when an entry does not open with the key.
        /// </summary>
        private static SysKey DecryptSystemKey(IEnumerable<InvitationSystemKeyDTO> list, byte[] key)
        {
            var sysKey = new SysKey();
            foreach (var entry in list)
            {
                var plain = AesGcmEncrypter.AesGcmDecrypt(Convert.FromBase64String(entry.EncryptedSystemKey), key);
                var part = JsonConvert.DeserializeObject<SysKey>(Encoding.UTF8.GetString(plain));
                sysKey.Keys.AddRange(part?.Keys ?? new List<SysKeyDetail>());
            }

            sysKey.Keys = sysKey.Keys.OrderBy(k => k.KeyId).ToList();
            return sysKey;
        }

        private static void ThrowWhenNotAccepted(AcceptInvitationResultDTO result, string step)
        {
            if (result == null)
            {
                throw new InvitationException($"HandleAcceptInvitationAsync: no answer when {step} the invitation", AcceptInvitationStatus.Error);
            }

            if (result.AcceptanceStatus != AcceptInvitationStatus.None)
            {
                throw new InvitationException($"HandleAcceptInvitationAsync: {step} the invitation failed", result.AcceptanceStatus);
            }
        }
    }
}
