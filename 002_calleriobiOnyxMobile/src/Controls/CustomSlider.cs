/*
 * Subclasses the Xamarin.Forms Slider and adds no behavior, so it works as a plain Slider.
 */
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls
{
    public class CustomSlider : Slider
    {
        public CustomSlider()
        {
        }
    }
}
