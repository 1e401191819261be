using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Cards
{
    /// <summary>
    /// A click card that opens an editor for what it shows.
    /// </summary>
    public class EditCard : ClickCard
    {

    }
}
