/*
 * Code-behind for a XAML page whose markup is compiled at build time and which code coverage
 * skips.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.OnboardingSuccess
{
  [ExcludeFromCodeCoverage]
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class OnboardingSuccessPage
  {
    public OnboardingSuccessPage()
    {
      // Builds the controls declared in the XAML; named elements stay null until this runs.
      InitializeComponent();
    }
  }
}
