/*
 * Event data that carries the Guid of a chosen system to its handlers.
 */
using System;

namespace callerio.biOnyx.Mobile.Views.SystemChoice
{
    public class SystemChoiceEventArgs : EventArgs
    {
        public Guid SystemId { get; set; }

        public SystemChoiceEventArgs()
        {
        }
    }
}
