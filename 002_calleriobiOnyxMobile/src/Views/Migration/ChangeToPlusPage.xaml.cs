/*
 * Code-behind for a XAML page compiled at build time, with no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Migration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeToPlusPage
    {
        public ChangeToPlusPage()
        {
            // Creates the controls declared in the page's XAML markup.
            InitializeComponent();
        }
    }
}
