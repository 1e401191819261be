using System;
using callerio.biOnyx.Mobile.Views.NotificationCenter;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.DataTemplateSelectors
{
    public class NotificationCardSelector : DataTemplateSelector
    {
        public DataTemplate ClickNotificationTemplate { get; set; }

        public DataTemplate RemoveNotificationTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // These three notification subtypes get the card with an arrow, every other subtype the
            // card with a delete button; a tap on either goes to the page's SelectNotificationCommand
            // (support and invitation taps open their pages there). Items that are not
            // NotificationViewModel throw instead of falling back.
            if (item is NotificationViewModel notificationViewModel)
            {
                switch (notificationViewModel.NotificationType)
                {
                    case NotificationSubType.DeviceOpened:
                    case NotificationSubType.DeviceReminderAlert:
                    case NotificationSubType.KeyRecoveryRequest:
                        return ClickNotificationTemplate;
                    default:
                        return RemoveNotificationTemplate;
                }
            }
            else
            {
                throw new ArgumentException(string.Format("Item is not of type {0}",
                    typeof(NotificationViewModel)), nameof(item));
            }
        }
    }
}
