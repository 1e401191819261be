/*
 * Loads the page's XAML at runtime, then assigns the element named "Instance" to its field.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.DeviceOverview;

public partial class DeviceOverviewPage
{

    private void __InitComponentRuntime() {
        this.LoadFromXaml(typeof(DeviceOverviewPage));
        // This must come after loading, because the name can be found only once the element tree
        // exists.
        Instance = NameScopeExtensions.FindByName<BasePage>((Element)this, "Instance");
    }
}
