/*
 * Code-behind for a page whose XAML markup is compiled at build time and loaded by the
 * constructor.
 */
#nullable disable

using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Restore
{
    [ExcludeFromCodeCoverage]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WriteDownBackupCodePage : TitlebarPage
	{
		public WriteDownBackupCodePage()
		{
			// Creates the elements declared in the XAML, so it must run before any code uses them.
			InitializeComponent();
		}
	}
}
