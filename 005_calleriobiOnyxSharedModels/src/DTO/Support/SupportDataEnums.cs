namespace callerio.biOnyx.Shared.Models.DTO.Support
{
    public enum SupportDataType
    {
        /// <summary>
        /// The values 50 and 51 match AccessLog and BiometricLog in PurposeTypeEnum.
        /// </summary>
        BiometricData = 42,
        AccessLog = 50,
        BiometricLog = 51
    }

    public enum SupportDataResult
    {
        Success = 0,
        /// <summary>
        /// MoreData means partial success; it is not an error.
        /// </summary>
        MoreData = 1,
        InvalidInput = 2,
        NotExist = 3,
        NotReady = 4,
        OutOfRange = 5
    }
}
