using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using callerio.biOnyx.Shared.Helpers;

namespace callerio.biOnyx.Shared.Models.DTO.Support
{

    /// <summary>
    /// Message for data recoded request.
    /// </summary>
    public class SupportDataRecodedRequestDto
    {
        /// <summary>
        /// Current transaction id.
        /// </summary>
        public Guid TransactionId { get; set; }

        /// <summary>
        /// Chunk index. Default index is 0.
        /// </summary>
        public int ChunkIndex { get; set; }


        /// <summary>
        /// Entries. Null is used for last response.
        /// </summary>
        public IEnumerable<SupportDataRecodingEntryDto> Entries { get; set; }

        /// <summary>
        /// Parameterless constructor for JSON SErializer.
        /// </summary>
        public SupportDataRecodedRequestDto()
        {
        }

        /// <summary>
        /// Constructor for final response
        /// </summary>
        /// <param name="transactionId"></param>
        /// <param name="chunkIndex"></param>
        /// <param name="entries"></param>
        public SupportDataRecodedRequestDto(Guid transactionId,
                                            int chunkIndex,
                                            IEnumerable<SupportDataRecodingEntryDto> entries)
        {
            TransactionId = transactionId;
            ChunkIndex = chunkIndex;
            // A null entries value marks the last response of the transfer.
            Entries = entries;
        }


        /// <summary>
        /// Creates a string formatted: {key1=value1, key2=value2}", key=value pair for all properties.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Only the entry count is logged, not the entry contents; null is reported as 0.
            int c = Entries != null ? Entries.Count() : 0;
            return "{" + $"" +
                   $"{nameof(TransactionId)}={TransactionId}, " +
                   $"{nameof(ChunkIndex)}={ChunkIndex}, " +
                   $"{nameof(Entries)}={c}" +
                   "}";
        }
    }
}
