// Stands in for Xamarin.Essentials' Email (the mail app): this machine has no mail app, so the
// composed mail is saved as a text file in <app data folder>/outbox (only this user may read it)
// and its path written to the standard error stream.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Email
    {
        public static async Task ComposeAsync(EmailMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            string folder = Path.Combine(FileStorage.AppDataDirectory, "outbox");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture) + ".txt");
            string to = string.Join(", ", message.To ?? new System.Collections.Generic.List<string>());
            string content = $"To: {to}{Environment.NewLine}Subject: {message.Subject}{Environment.NewLine}{Environment.NewLine}{message.Body}{Environment.NewLine}";
            await File.WriteAllTextAsync(path, content).ConfigureAwait(false);
            if (!OperatingSystem.IsWindows())
            {
                File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }

            HostOutput.Write("Email", $"{to}: {path}");
        }
    }
}
