/*
 * Code-behind for a page derived from TitlebarPage; its layout is defined in XAML that is compiled
 * at build time, and it adds no logic of its own.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Prism.Common;
using Prism.Navigation;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.Restore.SendCode 
{
	[global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public partial class SendRecoveryCodeSuccessPage : TitlebarPage
	{
		public SendRecoveryCodeSuccessPage()
		{
			// Builds the XAML-declared content, so named elements from the markup can only be used
			// after this call.
			InitializeComponent();
		}
	}
}
