/*
 * Code-behind for a page derived from TitlebarPage, with its layout in compiled XAML.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Settings.Support
{
	[ExcludeFromCodeCoverage]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SuccessSupportPage : TitlebarPage
	{
		public SuccessSupportPage()
		{
			// Builds the XAML-defined controls; without this call the page shows nothing.
			InitializeComponent();
		}
	}
}
