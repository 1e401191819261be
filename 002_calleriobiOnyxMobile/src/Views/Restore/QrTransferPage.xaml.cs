/*
 * Code-behind for a XAML page compiled at build time, whose constructor only loads its markup.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Restore
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class QrTransferPage : TitlebarPage
    {
        public QrTransferPage()
        {
            // Builds the XAML-declared controls, so code using named elements must run after this
            // call.
            InitializeComponent();
        }
    }
}
