/*
 * Code-behind for a wizard step page whose layout comes from its compiled XAML markup.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.LocalModeInitializeDevice
{
  [ExcludeFromCodeCoverage]
  [XamlCompilation (XamlCompilationOptions.Compile)]
  public partial class LocalModeInitializeDevicePage : WizardStepPage
  {
    public LocalModeInitializeDevicePage ()
    {
      // Builds the XAML-declared controls; this must run before any of them are used.
      InitializeComponent ();
    }
  }
}
