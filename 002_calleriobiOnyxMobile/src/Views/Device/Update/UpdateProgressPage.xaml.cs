using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.Update
{
	/// <summary>
	/// Firmware update progress page.
	/// </summary>
	[ExcludeFromCodeCoverage]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UpdateProgressPage : TitlebarPage
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public UpdateProgressPage()
		{
			// Loads the compiled XAML, where the title bar exit button binds to CancelCommand.
			InitializeComponent();
		}
	}
}
