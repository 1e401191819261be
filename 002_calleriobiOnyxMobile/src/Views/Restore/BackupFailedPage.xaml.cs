/*
 * Code-behind for a XAML page derived from TitlebarPage; its constructor just loads the compiled
 * markup.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Prism;
using Prism.Ioc;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Restore
{
	[ExcludeFromCodeCoverage]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BackupFailedPage : TitlebarPage
	{
		public BackupFailedPage()
		{
			// Builds the XAML-declared controls; named elements stay null until this runs.
			InitializeComponent ();
		}
	}
}
