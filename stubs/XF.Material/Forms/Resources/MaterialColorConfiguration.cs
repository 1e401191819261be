// Stands in for XF.Material's XF.Material.Forms.Resources.MaterialColorConfiguration.
using Xamarin.Forms;

namespace XF.Material.Forms.Resources
{
    /// <summary>The colours of the material controls.</summary>
    public class MaterialColorConfiguration
    {
        public Color Primary { get; set; } = Color.Default;
    }
}
