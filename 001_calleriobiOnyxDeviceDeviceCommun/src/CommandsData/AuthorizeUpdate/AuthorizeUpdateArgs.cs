/*
 * Plain argument holder carrying the update version string for an authorize-update request.
 */
using System.Diagnostics.CodeAnalysis;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.AuthorizeUpdate;

[ExcludeFromCodeCoverage]
public class AuthorizeUpdateArgs
{
    public string UpVers { get; set; }
}
