// Stands in for Xamarin.Essentials' MainThread: the main thread is the one behind Xamarin.Forms'
// dispatcher (Device.BeginInvokeOnMainThread), which the program's start sets up.
using System;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
            => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
    }
}
