namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages
{
    /// <summary>
    /// The dashboard's tabs, for the check whether the current user may open one.
    /// </summary>
    public enum TabPage
    {
        Function,
        User,
        Device,
        AccessPoint,
        Group
    }
}
