using FluentValidation;
using callerio.biOnyx.Shared.Helpers;

namespace callerio.biOnyx.Shared.Models.DTO.Support
{
    /// <summary>
    /// Entry containing file name and dictionary.
    /// </summary>
    public class SupportDataRecodingEntryDto
    {
        /// <summary>
        /// Original name of file.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Json string of the biometric dictionary object. While commiong this data, in json it is escaped twice so it needs to be unescaped twice.
        /// </summary>
        public string RawDictionary { get; set; }

        /// <summary>
        /// Check data.
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // Only presence is checked; the dictionary string is not parsed here.
            return !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(RawDictionary);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // The whole raw dictionary is printed, so a log of this value holds the full payload.
            return "{Name=" + Name + ", RawDictionary=" + RawDictionary + "}";
        }
    }
}
