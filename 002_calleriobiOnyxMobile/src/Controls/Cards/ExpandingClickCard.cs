using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Cards
{
    /// <summary>
    /// A click card that fills the width it is given.
    /// </summary>
    public class ExpandingClickCard : ClickCard
    {

        public ExpandingClickCard()
        {
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
        }

    }
}
