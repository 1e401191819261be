// Stands in for Xamarin.Essentials.Interfaces' IBrowser (the browser behind an interface).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials.Interfaces
{
    public interface IBrowser
    {
        Task OpenAsync(Uri uri);
    }
}
