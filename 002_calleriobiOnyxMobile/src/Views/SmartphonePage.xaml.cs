/*
 * Code-behind for a XAML page built on TitlebarPage, with its markup compiled at build time.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Prism.Navigation;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SmartphonePage : TitlebarPage
    {
        public SmartphonePage()
        {
            // Builds the controls declared in XAML; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
