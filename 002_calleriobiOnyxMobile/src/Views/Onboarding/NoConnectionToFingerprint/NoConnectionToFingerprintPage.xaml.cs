/*
 * Code-behind for a XAML page derived from TitlebarPage, with its markup compiled at build time
 * and excluded from coverage.
 */
using System.Diagnostics.CodeAnalysis;

using callerio.biOnyx.Mobile.Common.Pages;

using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.NoConnectionToFingerprint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class NoConnectionToFingerprintPage : TitlebarPage
    {
        /// <summary>
        /// InitializeComponent builds the page's compiled XAML layout.
        /// </summary>
        public NoConnectionToFingerprintPage() => InitializeComponent();
    }
}
