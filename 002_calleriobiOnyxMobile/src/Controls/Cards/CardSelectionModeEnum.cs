/*
 * Card selection modes; Single is 0, so it is the default value.
 */
namespace callerio.biOnyx.Mobile.Controls.Cards
{
    public enum CardSelectionModeEnum
    {
        Single = 0,
        Multiple
    }
}
