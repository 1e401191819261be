/*
 * Page whose XAML is compiled at build time; the constructor only builds that markup on a
 * TitlebarPage base.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using callerio.biOnyx.Mobile.Common.Pages;

namespace callerio.biOnyx.Mobile.Views.AppIntro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseModePage : TitlebarPage
    {
        public ChooseModePage()
        {
            // Creates the XAML-declared controls, which stay unset until this call.
            InitializeComponent();
        }
    }
}
