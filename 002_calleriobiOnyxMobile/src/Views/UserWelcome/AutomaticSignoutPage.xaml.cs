/*
 * Code-behind whose constructor only builds the page's compiled XAML layout.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.UserWelcome
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
	public partial class AutomaticSignoutPage
	{
		public AutomaticSignoutPage ()
		{
			// Controls named in the XAML stay null until this call runs.
			InitializeComponent ();
		}
	}
}
