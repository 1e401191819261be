/*
 * Partial page whose constructor builds its controls from compiled XAML; excluded from coverage.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.ConfirmEmail
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[ExcludeFromCodeCoverage]
	public partial class ConfirmEmailPage
	{
		public ConfirmEmailPage()
		{
			// Creates the XAML-declared elements, so they exist only after this call.
			InitializeComponent();
		}
	}
}
