using System;
using FluentValidation;
using callerio.biOnyx.Shared.Helpers;

namespace callerio.biOnyx.Shared.Models.DTO.Support
{
    /// <summary>
    /// User informations
    /// </summary>
    public class SupportUserInfoDto
    {
        /// <summary>
        /// MemberId of request sender.
        /// </summary>
        public string MemberId { get; set; }
        /// <summary>
        /// Original request time.
        /// </summary>
        public DateTime RequestUtcDt { get; set; }
        /// <summary>
        /// Transaction Id for this request.
        /// </summary>
        public Guid TransactionId { get; set; }

        /// <summary>
        /// Check data.
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // DateTime.MinValue is the default for an unset time, so a request with no time set
            // fails the check.
            return !string.IsNullOrEmpty(MemberId) && TransactionId != Guid.Empty && RequestUtcDt != DateTime.MinValue;
        }



        /// <summary>
        /// Creates a string formatted: {key1=value1, key2=value2}", key=value pair for all properties.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The request time is printed in ISO 8601 form.
            return "{" + $"{nameof(MemberId)}={MemberId}, {nameof(RequestUtcDt)}={RequestUtcDt.ToStringIso8601()}, {nameof(TransactionId)}={TransactionId}" + "}";
        }
    }
}
