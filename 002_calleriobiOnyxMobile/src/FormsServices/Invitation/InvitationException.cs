using System;
using callerio.biOnyx.Shared.Models.DTO.Invitation;

namespace callerio.biOnyx.Mobile.FormsServices.Invitation
{
    /// <summary>
    /// Raised when accepting an invitation fails; carries the status the acceptance ended with.
    /// </summary>
    public class InvitationException : Exception
    {
        public InvitationException(string message, AcceptInvitationStatus errorStatus)
            : base(message)
        {
            ErrorStatus = errorStatus;
        }

        public AcceptInvitationStatus ErrorStatus { get; }
    }
}
