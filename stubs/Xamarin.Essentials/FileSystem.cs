// Stands in for Xamarin.Essentials' FileSystem: the app's folders on this machine, under the app
// data folder (<user data folder>/<package name>).
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                Directory.CreateDirectory(FileStorage.AppDataDirectory);
                return FileStorage.AppDataDirectory;
            }
        }

        public static string CacheDirectory
        {
            get
            {
                string path = Path.Combine(FileStorage.AppDataDirectory, "cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
