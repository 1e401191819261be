/*
 * Code-behind for a compiled XAML page derived from TitlebarPage, with no logic beyond loading its
 * markup.
 */
using callerio.biOnyx.Mobile.Common.Pages;

using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.AccountRequired
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506: Classes should not be coupled too heavily", Justification = "Need to initialize all UI controls.")]
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountRequiredPage : TitlebarPage
    {
        public AccountRequiredPage()
        {
            // Builds the XAML-defined controls; named controls stay null until this runs.
            this.InitializeComponent();
        }
    }
}
