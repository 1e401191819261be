// Stands in for XF.Material's XF.Material.Forms.UI.MaterialTextFieldInputType.
namespace XF.Material.Forms.UI
{
    /// <summary>The kind of input a <see cref="MaterialTextField"/> takes.</summary>
    public enum MaterialTextFieldInputType
    {
        Default,
        Plain,
        Chat,
        Date,
        Email,
        Numeric,
        NumericPassword,
        Password,
        Telephone,
        Text,
        Time,
        Url,
    }
}
