using System;

namespace callerio.biOnyx.Shared.Models.DTO.BlobEncryption.Exceptions
{
    /// <summary>
    /// An encrypted blob lacks the parameters needed to decrypt it.
    /// </summary>
    public class ParsingBlobException : Exception
    {
        public ParsingBlobException() { }
        public ParsingBlobException(string message) : base(message) { }
        public ParsingBlobException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// None of the available keys is the key a blob was encrypted with.
    /// </summary>
    public class EncKeyNoFoundException : Exception
    {
        public EncKeyNoFoundException() { }
        public EncKeyNoFoundException(string message) : base(message) { }
        public EncKeyNoFoundException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Decryption gave no result: wrong key or damaged data.
    /// </summary>
    public class NoResultException : Exception
    {
        public NoResultException() { }
        public NoResultException(string message) : base(message) { }
        public NoResultException(string message, Exception inner) : base(message, inner) { }
    }
}
