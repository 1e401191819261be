/*
 * Code-behind for a log details page built on TitlebarPage, whose constructor just loads its
 * compiled XAML layout.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Logs
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogDetailsPage : TitlebarPage
    {
        public LogDetailsPage()
        {
            // Builds the XAML-defined controls; they do not exist before this call.
            InitializeComponent();
        }
    }
}
