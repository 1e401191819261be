// Stands in for Xamarin.Essentials.Interfaces' FileSystemImplementation (IFileSystem over the static FileSystem).
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Implementation
{
    public class FileSystemImplementation : IFileSystem
    {
        public string AppDataDirectory => FileSystem.AppDataDirectory;

        public string CacheDirectory => FileSystem.CacheDirectory;
    }
}
