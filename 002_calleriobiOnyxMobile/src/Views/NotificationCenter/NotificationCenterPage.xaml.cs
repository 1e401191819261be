/*
 * A ListPage subclass whose only behavior is loading its build-time compiled XAML layout on
 * construction.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;
using callerio.biOnyx.Mobile.Common.Pages;
namespace callerio.biOnyx.Mobile.Views.NotificationCenter
{
	[ExcludeFromCodeCoverage]
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class NotificationCenterPage : ListPage
	{
		public NotificationCenterPage ()
		{
			// Creates the XAML-declared elements, so it must run before any code uses them.
			InitializeComponent ();
		}
	}
}
