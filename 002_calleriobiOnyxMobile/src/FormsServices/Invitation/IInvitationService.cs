/*
 * Contract for invitations: generating an invitation key, encrypting a system key into invitation
 * DTOs and decrypting it back, and accepting, sharing, cancelling and listing invitations. It also
 * deletes notifications and classifies invitation codes by onboarding mode. The alias binds SysKey
 * to the core security type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Core.Exceptions;
using callerio.biOnyx.Shared.Models.DTO.Invitation;
using SysKey = callerio.biOnyx.Mobile.Core.Security.SystemKey.SysKey;

namespace callerio.biOnyx.Mobile.FormsServices.Invitation
{
    public interface IInvitationService
    {
        (string shortInvitationCode, byte[]) GenerateInvitationKey(Guid invitationId);
        /// <summary>
        /// Both overloads decrypt from the same DTO list. This one takes an invitation key string,
        /// and the next derives its input from a password plus the invitation id.
        /// </summary>
        Task<SysKey> DecryptSystemKeyAsync(List<InvitationSystemKeyDTO> list, string invitationKey);
        Task<SysKey> DecryptSystemKeyAsync(List<InvitationSystemKeyDTO> list, string password, Guid invitationId);
        /// <summary>
        /// Takes the raw byte array form of the invitation key, the same type GenerateInvitationKey
        /// returns. The single version returns one DTO, and EncrpytAllSysKey returns a list.
        /// </summary>
        InvitationSystemKeyDTO EncrpytSysKey(SysKey systemKey, byte[] invitationKey);
        List<InvitationSystemKeyDTO> EncrpytAllSysKey(SysKey systemKey, byte[] invitationKey);
        Task<Guid> HandleAcceptInvitationAsync(Guid invitationId, string password);
        void PostSystemChooseAction();
        Task<string> GetClientIdAsync();
        Task ShareInvitationAsync(string password, string invitationEmailAddress, bool useShareSheetInsteadOfEmail = false);
        /// <summary>
        /// Uses "tempinvitationqr.png" as the file name unless the caller passes another.
        /// </summary>
        Task ShareInvitationAsImageAndSharesheetAsync(string password, string fileName = "tempinvitationqr.png");
        Task ShareFileToSharesheetAsync(string title, string content, string fileName);
        Task CancelInvitationAndDeleteNotificationAsync(Guid invitationId);
        (string Title, string Text) GetErrorMessage(InvitationException invitationException);
        Task<IEnumerable<InvitationDTO>> GetAllPendingInvitationsAsync();
        Task<string> HandleNewInvitationAsync(Guid currentSystem, InviteUserDTO invitedUser);
        /// <summary>
        /// The notification is matched through a tag that defaults to "invitationId".
        /// </summary>
        Task<bool> DeleteNotificationAsync(Guid invitationId, string idNotificationTag = "invitationId");
        Task<IEnumerable<callerio.biOnyx.Shared.Models.DTO.User.UserSystemDTO>> GetForeignSystemsAsync();
        /// <summary>
        /// These three classify an invitation code: one returns its OnboardingMode, and two answer
        /// yes or no for plus and local mode.
        /// </summary>
        OnboardingMode GetOnboardingModeFromInvitationCode(string invitationCode);
        bool IsPlusModeInvitationCode(string invitationCode);
        bool IsLocalModeInvitationCode(string invitationCode);
    }
}
