using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Helpers
{
    /// <summary>
    /// Creates the hash algorithm that checksums are computed with (SHA-256).
    /// </summary>
    public class ChecksumAlgorithmFactory
    {
        public virtual HashAlgorithm Create()
        {
            return SHA256.Create();
        }
    }

    /// <summary>
    /// Checksum of an object: the lowercase hex hash of its compact JSON (UTF-8), so both sides of a
    /// shared document can tell whether they hold the same content.
    /// </summary>
    public class ChecksumCalculator
    {
        private readonly ChecksumAlgorithmFactory algorithmFactory;

        public ChecksumCalculator(ChecksumAlgorithmFactory algorithmFactory)
        {
            this.algorithmFactory = algorithmFactory ?? throw new ArgumentNullException(nameof(algorithmFactory));
        }

        public string Calculate(object content)
        {
            var json = JsonConvert.SerializeObject(content, Formatting.None);
            using var algorithm = algorithmFactory.Create();
            return Convert.ToHexString(algorithm.ComputeHash(Encoding.UTF8.GetBytes(json))).ToLowerInvariant();
        }
    }
}
