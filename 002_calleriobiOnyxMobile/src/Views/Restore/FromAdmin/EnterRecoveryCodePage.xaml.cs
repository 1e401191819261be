/*
 * Code-behind for a XAML page derived from the shared titlebar page; it adds no logic beyond
 * loading its markup.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Restore.FromAdmin
{
    [SuppressMessage("Interactivity", "CA2007:Call ConfigureAwait on the awaited task", Justification = "Xamarin.Forms has no SynchronizationContext")]
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnterRecoveryCodePage : Common.Pages.TitlebarPage
    {
        public EnterRecoveryCodePage()
        {
            // Builds the page's elements from its build-time-compiled XAML, so named controls
            // exist only after this call.
            InitializeComponent();
        }
    }
}
