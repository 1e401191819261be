// Stands in for Shiny.Push's push manager: there is no push service here, so access is granted and
// the registration token is one made for this installation (kept in a file under the user's data
// folder, as the phone keeps its token); no message ever arrives.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Shiny.Push
{
    /// <inheritdoc />
    public class PushManager : IPushManager
    {
        private readonly string tokenFile;

        public PushManager()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Shiny.Push", "registration-token"))
        {
        }

        public PushManager(string tokenFile)
        {
            this.tokenFile = tokenFile ?? throw new ArgumentNullException(nameof(tokenFile));
        }

        /// <inheritdoc />
        public async Task<PushAccessState> RequestAccess()
        {
            string token = null;
            if (File.Exists(tokenFile))
            {
                token = (await File.ReadAllTextAsync(tokenFile).ConfigureAwait(false)).Trim();
            }

            if (string.IsNullOrEmpty(token))
            {
                token = Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(Path.GetDirectoryName(tokenFile));
                await File.WriteAllTextAsync(tokenFile, token).ConfigureAwait(false);
            }

            return new PushAccessState(AccessState.Available, token);
        }
    }
}
