using System;


namespace callerio.biOnyx.Shared.Models.DTO.SystemExports
{
    /// <summary>
    /// Contains data for the state of an ongoing system export.
    /// </summary>
    public sealed class SystemExportOperationDTO
    {
        /// <summary>
        /// system id
        /// </summary>
        public Guid SystemId { get; }


        /// <summary>
        /// export id
        /// </summary>
        public Guid? ExportId { get; }


        /// <summary>
        /// operation state
        /// </summary>
        public SystemExportOperationStatus Status { get; }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="systemId"></param>
        /// <param name="exportId"></param>
        /// <param name="status"></param>
        public SystemExportOperationDTO(Guid systemId, Guid exportId, SystemExportOperationStatus status)
        {
            SystemId = systemId;
            // The constructor takes a non-nullable Guid, so ExportId is never null when set
            // through it.
            ExportId = exportId;
            Status = status;
        }
    }
}
