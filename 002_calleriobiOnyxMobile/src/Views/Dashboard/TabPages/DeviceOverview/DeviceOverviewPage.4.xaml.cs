using callerio.biOnyx.Mobile.Common.Pages;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.DeviceOverview
{
  public partial class DeviceOverviewPage : BasePage
  {
  }
}
