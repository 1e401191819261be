// Stands in for Xamarin.Essentials.Interfaces' MainThreadImplementation (IMainThread over the static MainThread).
using System;
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Implementation
{
    public class MainThreadImplementation : IMainThread
    {
        public void BeginInvokeOnMainThread(Action action) => MainThread.BeginInvokeOnMainThread(action);
    }
}
