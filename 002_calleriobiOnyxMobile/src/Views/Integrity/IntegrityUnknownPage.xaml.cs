/*
 * Xamarin.Forms page code-behind whose only work is loading the page's compiled XAML markup.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Integrity
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IntegrityUnknownPage
    {
        public IntegrityUnknownPage()
        {
            // Builds the controls declared in the XAML.
            InitializeComponent();
        }
    }
}
