/*
 * Returns InvitationTemplate for a system card container whose IsLeft flag is false. Every other
 * item gets DefaultTemplate, including containers with IsLeft true, items of other types and null.
 */
using callerio.biOnyx.Mobile.Models;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.DataTemplateSelectors
{
    public class SystemCardSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }

        public DataTemplate InvitationTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is SystemCardContainer systemCardContainer)
            {
                if (systemCardContainer.IsLeft == false)
                {
                    return InvitationTemplate;
                }
            }

            return DefaultTemplate;
        }
    }
}
