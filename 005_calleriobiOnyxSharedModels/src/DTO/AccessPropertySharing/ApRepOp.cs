namespace callerio.biOnyx.Shared.Models.DTO.AccessPropertySharing
{
    public enum ApRepOp
    {
        /// <summary>
        /// Each member name pairs an operation with the side it applies to, either the device or
        /// the cloud.
        /// </summary>
        Unknown = 0,

        // ReSharper disable once InconsistentNaming
        AddOnDev = 1,

        // ReSharper disable once InconsistentNaming
        AddOnCloud = 2,

        // ReSharper disable once InconsistentNaming
        DelOnDev = 3,

        // ReSharper disable once InconsistentNaming
        ModifyOnDev = 4,

        // ReSharper disable once InconsistentNaming
        ModifyOnCloud = 5
    }
}
