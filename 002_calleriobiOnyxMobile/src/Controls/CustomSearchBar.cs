/*
 * Subclasses the Xamarin.Forms SearchBar as its own type, adding no members of its own.
 */
using SkiaSharp.Views.Forms;

using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls
{
    public class CustomSearchBar : SearchBar
    {
    }
}
