/*
 * Image shapes for cards; Unmodified is 0 and therefore the default.
 */
namespace callerio.biOnyx.Mobile.Controls.Cards
{
    public enum ImageShape
    {
        Unmodified = 0,
        Circle
    }
}
