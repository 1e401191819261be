using System;
using FluentValidation;
using callerio.biOnyx.Shared.Helpers;

namespace callerio.biOnyx.Shared.Models.DTO.Support
{
    /// <summary>
    /// Message for data recoded response.
    /// </summary>
    public class SupportDataRecodedResponseDto
    {
        /// <summary>
        /// Result, if transfer has been finished or continue with next order.
        /// </summary>
        public SupportDataResult Result { get; set; }

        /// <summary>
        /// Current transaction id
        /// </summary>
        public Guid TransactionId { get; set; }



        /// <summary>
        /// Next index. If -1 this is the last response. If no error has occured the biOnyx-FP is waiting for a new command.
        /// </summary>
        public int NextIndex { get; set; }

        /// <summary>
        /// Index which is currently delivered by biOnyx-FP.
        /// </summary>
        public int CurrentIndex { get; set; }


        /// <summary>
        /// Parameter less constructor for Json
        /// </summary>
        public SupportDataRecodedResponseDto() : this(SupportDataResult.InvalidInput, Guid.Empty)
        {
        }

        /// <summary>
        /// Constructor for error data, message are send via BiEvent
        /// </summary>
        /// <param name="res"></param>
        /// <param name="transactionId"></param>
        public SupportDataRecodedResponseDto(SupportDataResult res, Guid transactionId)
        {
            // An error response has no valid index, so both indices are set to -1.
            Result = res;
            TransactionId = transactionId;
            // An index of -1 means there is no chunk and nothing further to request.
            CurrentIndex = -1;
            NextIndex = -1;
        }

        /// <summary>
        /// Creates a string formatted: {key1=value1, key2=value2}", key=value pair for all properties.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "{" + $"" +
                   $"{nameof(Result)}={Result}, " +
                   $"{nameof(TransactionId)}={TransactionId}, " +
                   $"{nameof(NextIndex)}={NextIndex}, " +
                   $"{nameof(CurrentIndex)}={CurrentIndex}" +
                   "}";
        }

        /// <summary>
        /// Create response for error result.
        /// </summary>
        /// <param name="res"></param>
        /// <param name="transactionId"></param>
        /// <returns></returns>
        public static SupportDataRecodedResponseDto CreateError(SupportDataResult res, Guid transactionId)
        {
            // The message itself is not part of this object.
            return new SupportDataRecodedResponseDto(res, transactionId);
        }

        /// <summary>
        /// Create response chunked response.
        /// </summary>
        /// <param name="transactionId"></param>
        /// <param name="currentIndex"></param>
        /// <param name="isLast"></param>
        /// <returns></returns>
        public static SupportDataRecodedResponseDto CreateChunk(Guid transactionId, int currentIndex, bool isLast)
        {
            // A last chunk ends the transfer with NextIndex set to -1; otherwise the next index is
            // one greater, so chunk 3 points to 4.
            return new SupportDataRecodedResponseDto(isLast ? SupportDataResult.FileFinished : SupportDataResult.ChunkFinished, transactionId)
            {
                CurrentIndex = currentIndex,
                NextIndex = isLast ? -1 : currentIndex + 1,
            };
        }
    }
}
