/*
 * Groups a user list, one key backup, a location and an onboarding flag into one serializable
 * payload. No validator is declared here for the combined object.
 */
namespace callerio.biOnyx.Shared.Models.DTO.User
{
    using global::System;
    using global::System.Collections.Generic;

    using callerio.biOnyx.Shared.Models.DTO.Location;

    [Serializable]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class UserOverviewAndBackupDTO
    {
        public IEnumerable<UserOverviewDTO> UserOverview { get; set; }
        public UserKeyBackupDTO KeyBackup { get; set; }
        public LocationDTO Location { get; set; }
        public bool IsOnboarded { get; set; }
    }
}
