// Stands in for Shiny.Notifications' AndroidOptions (the Android specific look of a notification).
namespace Shiny.Notifications
{
    public class AndroidOptions
    {
        public string SmallIconResourceName { get; set; }
    }
}
