// Stands in for Xamarin.Essentials.Interfaces' IMainThread (the main thread behind an interface).
using System;

namespace Xamarin.Essentials.Interfaces
{
    public interface IMainThread
    {
        void BeginInvokeOnMainThread(Action action);
    }
}
