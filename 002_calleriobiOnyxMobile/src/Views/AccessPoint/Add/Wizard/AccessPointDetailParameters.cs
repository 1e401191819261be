namespace callerio.biOnyx.Mobile.Views.AccessPoint.Add.Wizard
{
    /// <summary>
    /// Navigation parameter keys of the access point detail page.
    /// </summary>
    public static class AccessPointDetailParameters
    {
        public const string SelectedAccessPointId = nameof(SelectedAccessPointId);
        public const string BackNavigationPath = nameof(BackNavigationPath);
    }
}
