/*
 * Code-behind for a wizard step page whose layout is compiled from XAML at build time; it adds no
 * logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Converters;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.ChooseAccessPoint
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage] public partial class ChooseAccessPointPage : WizardStepPage
	{
	public ChooseAccessPointPage ()
	{
		// Builds the controls declared in the XAML, so it must run before any named element on the
		// page is used.
		InitializeComponent ();
	}
	}
}
