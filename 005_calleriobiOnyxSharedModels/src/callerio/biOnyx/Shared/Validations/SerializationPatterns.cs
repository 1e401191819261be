namespace callerio.biOnyx.Shared.Validations
{
    /// <summary>
    /// Regular expressions for serialized values.
    /// </summary>
    public static class SerializationPatterns
    {
        /// <summary>
        /// Standard Base64 with padding; the empty text matches too.
        /// </summary>
        public const string Base64 = "^(?:[A-Za-z0-9+/]{4})*(?:[A-Za-z0-9+/]{2}==|[A-Za-z0-9+/]{3}=)?$";
    }
}
