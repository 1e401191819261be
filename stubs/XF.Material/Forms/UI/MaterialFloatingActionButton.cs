// Stands in for XF.Material's floating action button (a plain Forms button here; no renderer).
using Xamarin.Forms;

namespace XF.Material.Forms.UI
{
    /// <summary>A round button floating over a page's content.</summary>
    public class MaterialFloatingActionButton : Button
    {
    }
}
