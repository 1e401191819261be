// Stands in for Xamarin.Essentials.Interfaces' BrowserImplementation (IBrowser over the static Browser).
using System;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Implementation
{
    public class BrowserImplementation : IBrowser
    {
        public Task OpenAsync(Uri uri) => Browser.OpenAsync(uri);
    }
}
