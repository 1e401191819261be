using System;

namespace callerio.biOnyx.Shared.Models.DTO.SystemExports
{
    /// <summary>
    /// Contains basic data about an export for a specific system.
    /// </summary>
    public sealed class SystemExportDTO
    {
        /// <summary>
        /// system id
        /// </summary>
        public Guid SystemId { get; }


        /// <summary>
        /// export id
        /// </summary>
        public Guid ExportId { get; }


        /// <summary>
        /// export timestamp
        /// </summary>
        public DateTime? TimestampUtc { get; }


        /// <summary>
        /// if export failed
        /// </summary>
        public bool Failed { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="systemId"></param>
        /// <param name="exportId"></param>
        /// <param name="timestampUtc"></param>
        /// <param name="failed"></param>
        public SystemExportDTO(Guid systemId, Guid exportId, DateTime? timestampUtc, bool failed)
        {
            // Values are set only here, so an instance cannot change after construction.
            SystemId = systemId;
            ExportId = exportId;
            // A null timestamp is kept as null and not replaced with a default time.
            TimestampUtc = timestampUtc;
            Failed = failed;
        }


    }
}
