// Stands in for MSAL's token cache (kept by the platform's secure store on a phone): a JSON file
// <user data folder>/Microsoft.Identity.Client/<client id>/accounts.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Microsoft.Identity.Client
{
    internal sealed class TokenCacheFile
    {
        private static readonly object Gate = new object();
        private readonly string path;

        public TokenCacheFile(string clientId)
        {
            string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            path = Path.Combine(dataFolder, "Microsoft.Identity.Client", clientId, "accounts.json");
        }

        public List<CachedAccount> Load()
        {
            lock (Gate)
            {
                if (!File.Exists(path))
                {
                    return new List<CachedAccount>();
                }

                return JsonSerializer.Deserialize<List<CachedAccount>>(File.ReadAllText(path)) ?? new List<CachedAccount>();
            }
        }

        public void Save(List<CachedAccount> accounts)
        {
            lock (Gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                string temporary = path + ".tmp";
                File.WriteAllText(temporary, JsonSerializer.Serialize(accounts, new JsonSerializerOptions { WriteIndented = true }));
                File.Move(temporary, path, true);
            }
        }
    }

    /// <summary>
    /// One signed-in account with the tokens last issued to it.
    /// </summary>
    internal sealed class CachedAccount
    {
        public string Email { get; set; }

        public Guid ObjectId { get; set; }

        public string Policy { get; set; }

        public string TenantId { get; set; }

        public string IdToken { get; set; }

        public string AccessToken { get; set; }

        public DateTime ExpiresOnUtc { get; set; }

        public string Identifier() => ObjectId + "-" + Policy.ToLowerInvariant() + "." + TenantId;
    }
}
