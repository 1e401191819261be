/*
 * Subscribe-only view of the app's start, sleep and resume events.
 */
using System;

namespace callerio.biOnyx.Mobile.Core.AppLifecycle
{
    public interface IAppLifecycleEvents
    {
        event EventHandler Start;
        event EventHandler Sleep;
        event EventHandler Resume;
    }
}
