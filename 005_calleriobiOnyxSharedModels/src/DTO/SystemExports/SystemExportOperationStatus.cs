/*
 * Export phases 0 to 8 in listed order; Initializing 0 is the default, and HandlingError 7
 * precedes Failed 8.
 */
namespace callerio.biOnyx.Shared.Models.DTO.SystemExports
{
    public enum SystemExportOperationStatus
    {
        Initializing = 0,
        ExportingSqlDatabase = 1,
        ExportingCosmosDbDatabase = 2,
        ExportingBlobStorage = 3,
        ExportingIotHub = 4,
        Finalizing = 5,
        Completed = 6,
        HandlingError = 7,
        Failed = 8
    }
}
