/*
 * Sets the status bar colour from a System.Drawing.Color.
 */
using System.Drawing;

namespace callerio.biOnyx.Mobile.Core.PlatformServices
{
    public interface IStatusBarService
    {
        void SetStatusBarColor(Color statusBarColor);
    }
}
