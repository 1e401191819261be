/*
 * Wraps one group overview DTO as a selectable list item. AddToGroupPageViewModel filters these by
 * Group name and id and sets IsSelected.
 */
using callerio.biOnyx.Mobile.Common.ViewModels;
using callerio.biOnyx.Shared.Models.DTO.Group;

namespace callerio.biOnyx.Mobile.Views.Users.NewUser.AddToGroup
{
    public class GroupOverviewViewModel : SelectableViewModel
    {
        public GroupOverviewDTO Group { get; set; }

        public GroupOverviewViewModel(GroupOverviewDTO group)
        {
            this.Group = group;
        }
    }
}
