/*
 * Declares a page deriving from TitlebarPage whose layout comes entirely from its
 * build-time-compiled XAML.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using Prism.Navigation.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.ExternalHttpCalls.ConfirmUpdate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmUpdateRequestPage : TitlebarPage
    {
        /// <summary>
        /// InitializeComponent builds the XAML-defined controls, so it must run before anything
        /// uses them.
        /// </summary>
        public ConfirmUpdateRequestPage() => InitializeComponent();
    }
}
