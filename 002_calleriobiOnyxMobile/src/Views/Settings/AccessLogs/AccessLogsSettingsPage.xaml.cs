/*
 * Code-behind for a TitlebarPage whose layout comes from XAML compiled at build time; it is
 * excluded from coverage.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Settings.AccessLogs
{
	[global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	[ExcludeFromCodeCoverage]
	public partial class AccessLogsSettingsPage : TitlebarPage
	{
		public AccessLogsSettingsPage()
		{
			// Builds the controls from the XAML; named elements stay null until this runs.
			InitializeComponent();
		}
	}
}
