namespace callerio.biOnyx.Shared.Models.DTO.Cloudmanagement
{
    /// <summary>
    /// The API versions a device firmware speaks: with the cloud, with the app, of the firmware and of
    /// the firmware update.
    /// </summary>
    public class ApiVersionDTO
    {
        public int CloudVersion { get; set; }
        public int AppVersion { get; set; }
        public int FwVersion { get; set; }
        public int FwUpdateVersion { get; set; }
    }
}
