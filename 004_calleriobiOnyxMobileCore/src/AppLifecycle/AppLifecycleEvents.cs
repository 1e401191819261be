/*
 * Event source for start, sleep and resume. Each Raise method fires its matching event with the
 * given sender and empty args, and does nothing when no handler is attached.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace callerio.biOnyx.Mobile.Core.AppLifecycle
{
    [ExcludeFromCodeCoverage]
    public class AppLifecycleEvents : IAppLifecycleEvents
    {
        public event EventHandler Start;
        public event EventHandler Sleep;
        public event EventHandler Resume;

        public void RaiseStart(object sender)
        {
            Start?.Invoke(sender, EventArgs.Empty);
        }

        public void RaiseSleep(object sender)
        {
            Sleep?.Invoke(sender, EventArgs.Empty);
        }

        public void RaiseResume(object sender)
        {
            Resume?.Invoke(sender, EventArgs.Empty);
        }
    }
}
