/*
 * Code-behind for a restore page whose layout comes from XAML, built on TitlebarPage and excluded
 * from coverage.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Restore
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class QrCodePage : TitlebarPage
    {
        public QrCodePage()
        {
            // Builds the controls declared in the page's XAML; without this call the page shows no
            // content.
            InitializeComponent();
        }
    }
}
