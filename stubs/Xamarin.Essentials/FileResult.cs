// Stands in for Xamarin.Essentials' FileResult (a file the user picked).
using System.IO;

namespace Xamarin.Essentials
{
    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; }

        public System.Threading.Tasks.Task<Stream> OpenReadAsync() => System.Threading.Tasks.Task.FromResult<Stream>(File.OpenRead(FullPath));
    }
}
