// Stands in for XF.Material's XF.Material.Forms.Resources.MaterialConfiguration.
namespace XF.Material.Forms.Resources
{
    /// <summary>Configuration given to <see cref="Material.Init(Xamarin.Forms.Application, MaterialConfiguration)"/>.</summary>
    public class MaterialConfiguration
    {
        public MaterialColorConfiguration ColorConfiguration { get; set; } = new MaterialColorConfiguration();
    }
}
