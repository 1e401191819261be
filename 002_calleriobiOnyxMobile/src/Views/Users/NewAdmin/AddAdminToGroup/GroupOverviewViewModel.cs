/*
 * Wraps one group overview record so it can be listed and flagged as selected in the admin group
 * picker.
 */
using callerio.biOnyx.Mobile.Common.ViewModels;
using callerio.biOnyx.Shared.Models.DTO.Group;

namespace callerio.biOnyx.Mobile.Views.Users.NewAdmin.AddAdminToGroup
{
    public class GroupOverviewViewModel : SelectableViewModel
    {
        public GroupOverviewDTO Group { get; set; }

        public GroupOverviewViewModel(GroupOverviewDTO group)
        {
            Group = group;
        }
    }
}
