/*
 * Shows a welcome page built from compiled XAML on top of BasePage, and decides how the hardware
 * back button behaves while the page is shown.
 */
using callerio.biOnyx.Mobile.Controls;
using callerio.biOnyx.Mobile.Common.Pages;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.AppIntro
{
    [SuppressMessage("ReSharper", "EmptyGeneralCatchClause", Justification = "Auto generated")]
    [SuppressMessage("ReSharper", "MemberCanBePrivate.Global", Justification = "Auto generated")]
    [SuppressMessage("ReSharper", "AsyncVoidLambda" , Justification = "Auto generated")]
    [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Auto generated")]
    [SuppressMessage("AsyncUsage.CSharp.Naming", "VSTHRD200:Use \"Async\" suffix for async methods", Justification = "Auto generated")]
    [SuppressMessage("ReSharper", "RedundantNameQualifier", Justification = "Auto generated")]
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BionyxWelcomePage : BasePage
    {
        public BionyxWelcomePage()
        {
            // Loads the compiled XAML for this page, so named elements from the markup exist only
            // after this call returns.
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning false reports the press as unhandled, so Xamarin.Forms carries out its
            // default back navigation instead of keeping the user here.
            return false;
        }
    }
}
