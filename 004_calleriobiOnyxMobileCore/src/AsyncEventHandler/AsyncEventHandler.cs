/*
 * Event handler delegate that returns a Task, so raisers can await subscribers.
 */
using System;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.AsyncEventHandler
{
    public delegate Task AsyncEventHandler<TEventArgs>(object sender, TEventArgs e) where TEventArgs : EventArgs;
}
