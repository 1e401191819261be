namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.DeviceOverview
{
    /// <summary>
    /// The segments of the device overview's category tabs. The value is the tab's index
    /// (DeviceOverviewPageViewModel.SelectedIndex), so the order follows the tabs: all devices,
    /// fingerprint devices, controllers.
    /// </summary>
    public enum DeviceOverviewSegmentControl
    {
        All = 0,
        Fingerprint = 1,
        Controller = 2
    }
}
