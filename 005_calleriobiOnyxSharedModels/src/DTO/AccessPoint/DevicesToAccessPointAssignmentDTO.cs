/*
 * Carries only an optional old access point id; null means none was given.
 */
namespace callerio.biOnyx.Shared.Models.DTO.AccessPoint;

public class DevicesToAccessPointAssignmentDTO
{
    public int? OldAccessPointId { get; set; }
}
