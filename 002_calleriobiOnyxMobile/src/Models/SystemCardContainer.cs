/*
 * Holds either a user system view model or an invitation, depending on which constructor was used,
 * so both kinds can be handled as one type.
 */
using callerio.biOnyx.Mobile.Views.SystemChoice;
using callerio.biOnyx.Shared.Helpers.HelperTypes;
using callerio.biOnyx.Shared.Models.DTO.Invitation;

namespace callerio.biOnyx.Mobile.Models
{
    public class SystemCardContainer : Either<UserSystemViewModel, InvitationDTO>
    {
        public UserSystemViewModel UserSystem => this.LeftOrDefault();

        public InvitationDTO Invitation => this.RightOrDefault();

        public SystemCardContainer(UserSystemViewModel left) : base(left)
        {
        }

        public SystemCardContainer(InvitationDTO right) : base(right)
        {
        }
    }
}
