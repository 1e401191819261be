using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using callerio.biOnyx.Shared.Helpers;

namespace callerio.biOnyx.Shared.Models.DTO.Support
{
    /// <summary>
    /// Message for data recode order response.
    /// </summary>
    public class SupportDataRecodeOrderResponseDto
    {
        /// <summary>
        /// Result, if transfer has been finished or continue with next order.
        /// </summary>
        public SupportDataResult Result { get; set; }

        /// <summary>
        /// Current transaction id.
        /// </summary>
        public Guid TransactionId { get; set; }



        /// <summary>
        /// Next index. If -1 this is the last response. If no error has occured the biOnyx-FP is waiting for a new command. This will be the same number as in <see cref="SupportDataRecodedRequestDto"/> for validating reasons.
        /// </summary>
        public int NextIndex { get; set; }

        /// <summary>
        /// Index which is requested.
        /// </summary>
        public int CurrentIndex { get; set; }


        /// <summary>
        /// Entries with raw biometric data. Need to be unescaped first.
        /// </summary>
        public IEnumerable<SupportDataRecodingEntryDto> Entries { get; set; }


        /// <summary>
        /// Parameter less constructor for JSON.
        /// </summary>
        public SupportDataRecodeOrderResponseDto() : this(SupportDataResult.InvalidInput, Guid.Empty)
        {
            // This runs after the chained constructor, so Entries is set twice; the result is the
            // same empty list.
            Entries = new List<SupportDataRecodingEntryDto>();
        }



        /// <summary>
        /// Constructor for error result.
        /// </summary>
        /// <param name="res"></param>
        /// <param name="transactionId"></param>
        public SupportDataRecodeOrderResponseDto(SupportDataResult res, Guid transactionId)
        {
            // Defaults mark an error or unset response: there are no indices and the entry list is
            // empty.
            Result = res;
            TransactionId = transactionId;
            CurrentIndex = -1;
            NextIndex = -1;
            Entries = new List<SupportDataRecodingEntryDto>();
        }




        /// <summary>
        /// Creates a string formatted: {key1=value1, key2=value2}", key=value pair for all properties.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            int c = Entries != null ? Entries.Count() : 0;
            return "{" + $"" +
                   $"{nameof(Result)}={Result}, " +
                   $"{nameof(TransactionId)}={TransactionId}, " +
                   $"{nameof(NextIndex)}={NextIndex}, " +
                   $"{nameof(CurrentIndex)}={CurrentIndex}, " +
                   $"{nameof(Entries)}={c}" +
                   "}";
        }

        /// <summary>
        /// Create response for error result.
        /// </summary>
        /// <param name="res"></param>
        /// <param name="transactionId"></param>
        /// <returns></returns>
        public static SupportDataRecodeOrderResponseDto CreateError(SupportDataResult res, Guid transactionId)
        {
            return new SupportDataRecodeOrderResponseDto(res, transactionId);
        }

        /// <summary>
        /// Create response chunked response.
        /// </summary>
        /// <param name="transactionId"></param>
        /// <param name="currentIndex"></param>
        /// <param name="isLast"></param>
        /// <param name="entries"></param>
        /// <returns></returns>
        public static SupportDataRecodeOrderResponseDto CreateChunk(Guid transactionId,
                                                                    int currentIndex,
                                                                    bool isLast,
                                                                    IEnumerable<SupportDataRecodingEntryDto> entries)
        {
            // Chunk 0 that is not the last gives NextIndex 1; the last chunk gives -1 and ends
            // with FileFinished.
            return new SupportDataRecodeOrderResponseDto(isLast ? SupportDataResult.FileFinished : SupportDataResult.ChunkFinished, transactionId)
            {
                CurrentIndex = currentIndex,
                NextIndex = isLast ? -1 : currentIndex + 1,
                Entries = entries
            };
        }
    }
}
