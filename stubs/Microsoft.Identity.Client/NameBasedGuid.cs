// Part of the stand-in for the B2C sign-in service: the object id of a user is a name-based GUID
// (RFC 4122 version 5, URL namespace) of "mailto:<address in lower case>", so the same address
// always signs in as the same user.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Identity.Client
{
    internal static class NameBasedGuid
    {
        private static readonly Guid UrlNamespace = new Guid("6ba7b811-9dad-11d1-80b4-00c04fd430c8");

        public static Guid FromEmail(string email)
        {
            byte[] name = Encoding.UTF8.GetBytes("mailto:" + email.Trim().ToLowerInvariant());
            byte[] space = UrlNamespace.ToByteArray(bigEndian: true);
            byte[] input = new byte[space.Length + name.Length];
            Buffer.BlockCopy(space, 0, input, 0, space.Length);
            Buffer.BlockCopy(name, 0, input, space.Length, name.Length);

            byte[] hash = SHA1.HashData(input);
            byte[] bytes = new byte[16];
            Array.Copy(hash, bytes, 16);
            bytes[6] = (byte)((bytes[6] & 0x0F) | 0x50);
            bytes[8] = (byte)((bytes[8] & 0x3F) | 0x80);
            return new Guid(bytes, bigEndian: true);
        }
    }
}
