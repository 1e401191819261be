/*
 * Code-behind for a XAML page based on TitlebarPage, with its markup compiled at build time.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Settings.Support
{
	[ExcludeFromCodeCoverage]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AdvancedSupportPage : TitlebarPage
	{
		/// <summary>
		/// InitializeComponent creates the controls declared in the page's XAML markup.
		/// </summary>
		public AdvancedSupportPage() => InitializeComponent();
	}
}
