/*
 * Code-behind for the actor onboarding page; its constructor only loads the XAML-compiled layout
 * through InitializeComponent.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.OnboardingActor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
	public partial class OnboardingActorPage
    {
		public OnboardingActorPage()
		{
			InitializeComponent();
		}
	}
}
