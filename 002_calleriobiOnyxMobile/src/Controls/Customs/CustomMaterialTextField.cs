using XF.Material.Forms.UI;

namespace callerio.biOnyx.Mobile.Controls.Customs
{
    /// <summary>
    /// The app's material text field; a type of its own so that styles and platform renderers can
    /// address it apart from the plain material field.
    /// </summary>
    public class CustomMaterialTextField : MaterialTextField
    {
    }
}
