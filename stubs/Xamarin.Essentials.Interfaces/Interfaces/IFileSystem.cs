// Stands in for Xamarin.Essentials.Interfaces' IFileSystem (the app's file system behind an interface).
namespace Xamarin.Essentials.Interfaces
{
    public interface IFileSystem
    {
        string AppDataDirectory { get; }

        string CacheDirectory { get; }
    }
}
