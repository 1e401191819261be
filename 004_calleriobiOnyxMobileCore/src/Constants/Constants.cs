/*
 * Backend API version, split into major 6 and minor 2.
 */
namespace callerio.biOnyx.Mobile.Core.Constants
{
    public static class Constants
    {
        public const int BackendApiVersionMajor = 6;
        public const int BackendApiVersionMinor = 2;

    }
}
