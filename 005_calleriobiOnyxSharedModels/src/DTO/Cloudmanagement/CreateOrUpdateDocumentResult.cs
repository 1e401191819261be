
namespace callerio.biOnyx.Shared.Models.DTO.Cloudmanagement
{
    [TypewriterEnabled]
    public enum CreateOrUpdateDocumentResult
    {
        //Result 0 cannot be an enum value because 0 is the result on Success.
        Create = 10,
        Error = 20,
        Update = 30,
        // The document version was specified explicitly, but it is not the version one expects for an update.
        InvalidVersion = 40
    }
}
