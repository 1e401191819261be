/*
 * Builds the data template for device category tabs: each tab is a segmented tab item whose
 * selection is bound both ways to the category's IsChecked and whose label shows its Name. Its
 * style comes from a resource looked up on the page first, then on the application.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Sharpnado.Tabs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.DeviceOverview
{
    public partial class DeviceOverviewPage : BasePage
    {
        private DataTemplate CreateDeviceCategoryTabTemplate()
        {
            return new DataTemplate(() =>
            {
                var tabItem = new SegmentedTabItem();
                tabItem.SetValue(TabTextItem.FontFamilyProperty, "FontRegular");
                tabItem.IsSelectable = true;
                // Two-way binding lets a tapped tab set IsChecked, and lets a change to IsChecked
                // select the tab.
                tabItem.SetBinding(TabItem.IsSelectedProperty, new Binding(nameof(DeviceCategoryViewModel.IsChecked), BindingMode.TwoWay));
                tabItem.SetBinding(TabTextItem.LabelProperty, new Binding(nameof(DeviceCategoryViewModel.Name)));
                // If neither dictionary holds the key, or the value is not a Style, the tab gets a
                // null style.
                tabItem.Style = FindResource("SegmentedTabStyle") as Style;
                return tabItem;
            });
        }

        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // A page resource takes precedence over an application resource with the same key.
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }
    }
}
