/*
 * An ImageButton that adds nothing beyond its constructor, so its look comes from the XAML
 * compiled with it.
 */
namespace callerio.biOnyx.Mobile.Controls
{
    using System.Diagnostics.CodeAnalysis;
    using Xamarin.Forms.Xaml;

    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageHeaderButton : ImageButton
    {
        public PageHeaderButton()
        {
            this.InitializeComponent();
        }
    }
}
