namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
    /// <summary>
    /// Regular expressions for the names and values of the management API.
    /// </summary>
    public static class ManagementValidationExpressions
    {
        /// <summary>
        /// Text that neither starts with a digit or whitespace nor ends with whitespace.
        /// </summary>
        public const string NonEmptyTextIdentifier = "^(?![\\d\\s])[\\p{L}\\p{N}\\p{P}\\p{S}\\u0020]*[\\p{L}\\p{N}\\p{P}\\p{S}]$";

        /// <summary>
        /// Content types a webhook request body may have.
        /// </summary>
        public const string RequestBodyContentTypes = "^(application/json|application/x-www-form-urlencoded|text/plain|application/xml|text/xml)$";
    }
}
