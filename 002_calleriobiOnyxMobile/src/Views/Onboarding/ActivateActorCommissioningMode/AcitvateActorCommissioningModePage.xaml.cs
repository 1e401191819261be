/*
 * Code-behind for a build-time-compiled XAML page derived from TitlebarPage, adding no behavior
 * beyond loading its markup.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ActivateActorCommissioningMode
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivateActorCommissioningModePage : TitlebarPage
    {
        public ActivateActorCommissioningModePage()
        {
            // Builds the XAML-defined elements; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
