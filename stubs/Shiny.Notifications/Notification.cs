// Stands in for Shiny.Notifications' Notification (a local notification shown by the phone).
using System.Collections.Generic;

namespace Shiny.Notifications
{
    public class Notification
    {
        public string Title { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Data handed back when the user taps the notification.
        /// </summary>
        public Dictionary<string, string> Payload { get; set; } = new Dictionary<string, string>();

        public AndroidOptions Android { get; set; } = new AndroidOptions();
    }
}
