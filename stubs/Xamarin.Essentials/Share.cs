// Stands in for Xamarin.Essentials' Share (the share sheet): this machine has no other apps to
// share with, so the shared text, or a copy of the shared file, is saved in <app data folder>/shared
// (only this user may read it) and its path written to the standard error stream.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Share
    {
        public static async Task RequestAsync(ShareTextRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            string folder = Path.Combine(FileStorage.AppDataDirectory, "shared");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture) + ".txt");
            string content = $"Title: {request.Title}{Environment.NewLine}Subject: {request.Subject}{Environment.NewLine}{Environment.NewLine}{request.Text}{Environment.NewLine}";
            await File.WriteAllTextAsync(path, content).ConfigureAwait(false);
            if (!OperatingSystem.IsWindows())
            {
                File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }

            HostOutput.Write("Share", $"{request.Title}: {path}");
        }

        public static async Task RequestAsync(ShareFileRequest request)
        {
            if (request?.File == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            string folder = Path.Combine(FileStorage.AppDataDirectory, "shared");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture) + "-" + Path.GetFileName(request.File.FullPath));
            await using (var source = File.OpenRead(request.File.FullPath))
            await using (var target = File.Create(path))
            {
                await source.CopyToAsync(target).ConfigureAwait(false);
            }

            if (!OperatingSystem.IsWindows())
            {
                File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }

            HostOutput.Write("Share", $"{request.Title}: {path}");
        }
    }
}
