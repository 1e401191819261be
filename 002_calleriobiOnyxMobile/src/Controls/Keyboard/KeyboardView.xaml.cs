/*
 * An empty Grid subclass whose constructor adds no children or settings.
 */
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Keyboard
{
    public class KeyboardView : Grid
    {
        public KeyboardView()
        {
        }
    }
}
