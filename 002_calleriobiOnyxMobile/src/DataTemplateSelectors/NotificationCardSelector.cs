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
            // Only these three notification subtypes are clickable, and every other subtype gets
            // the remove template. Items that are not NotificationViewModel throw instead of
            // falling back.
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
