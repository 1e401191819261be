// Stands in for Shiny.Push's PushNotification (a received push message).
using System.Collections.Generic;
using Shiny.Notifications;

namespace Shiny.Push
{
    public class PushNotification
    {
        public PushNotification(IReadOnlyDictionary<string, string> data, Notification notification)
        {
            Data = data;
            Notification = notification;
        }

        /// <summary>
        /// The data part of the message.
        /// </summary>
        public IReadOnlyDictionary<string, string> Data { get; }

        /// <summary>
        /// The visible part of the message, null for a silent push.
        /// </summary>
        public Notification Notification { get; }
    }
}
