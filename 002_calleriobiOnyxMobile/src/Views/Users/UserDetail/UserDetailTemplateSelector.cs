/*
 * Picks the data template for each item in a user-detail list by the item's runtime type, so one
 * list can show access-property rows and group rows together.
 */
using Xamarin.Forms;
using callerio.biOnyx.Shared.Models.DTO.Group;

namespace callerio.biOnyx.Mobile.Views.Users.UserDetail
{
    public class UserDetailTemplateSelector: DataTemplateSelector
    {

        public DataTemplate UserAccessPropertyTemplate { get; set; }
        public DataTemplate GroupOverviewTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) {

            switch (item) {
                case UserAccessPropertiesViewModel accessPropertyOverview: {
                    return UserAccessPropertyTemplate;
                }
                case GroupOverviewDTO groupOverview: {
                    return GroupOverviewTemplate;
                }
            }

            // Null or any other item type reaches here and fails at render time.
            throw new System.NotSupportedException();
        }
    }
}
