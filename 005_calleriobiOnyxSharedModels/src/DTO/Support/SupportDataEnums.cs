/*
 * Support data transfer results; Success and Successful are both 0, and the values run from 0 to 8
 * without gaps.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Support
{
    public enum SupportDataResult
    {
        Success = 0,
        MoreData = 1,
        InvalidInput = 2,
        NotExist = 3,
        NotReady = 4,
        OutOfRange = 5,
        FileFinished = 6,
        ChunkFinished = 7,
        AbortSuccessful = 8,
        Successful = Success
    }
}
