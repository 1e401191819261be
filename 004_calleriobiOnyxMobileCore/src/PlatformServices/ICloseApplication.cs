/*
 * A single call that closes the running app from shared code.
 */
namespace callerio.biOnyx.Mobile.Core.PlatformServices
{
    public interface ICloseApplication
    {
        void CloseApp();
    }
}
