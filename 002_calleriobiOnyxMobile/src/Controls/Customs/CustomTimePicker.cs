using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Customs
{
    /// <summary>
    /// The app's time picker; a type of its own so that styles and platform renderers can address
    /// it apart from the plain time picker.
    /// </summary>
    public class CustomTimePicker : TimePicker
    {
    }
}
