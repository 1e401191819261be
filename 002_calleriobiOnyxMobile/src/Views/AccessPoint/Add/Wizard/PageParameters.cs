/*
 * Each key equals its own name through nameof, so renaming a constant changes the key that writers
 * and readers must share.
 */
namespace callerio.biOnyx.Mobile.Views.AccessPoint.Add.Wizard
{
    /// <summary>
    /// Navigation parameter keys that the add-access-point steps and the add-device page read.
    /// </summary>
    public static class PageParameters
    {
        public const string SelectedType = nameof(SelectedType);
        public const string SelectedAccessPointName = nameof(SelectedAccessPointName);
        public const string AssignedIdentificationDevice = nameof(AssignedIdentificationDevice);
        /// <summary>
        /// Uses the same strings as AccessPointDetailParameters, so either class reads the same
        /// parameter.
        /// </summary>
        public const string SelectedAccessPointId = nameof(SelectedAccessPointId);
        public const string NextNavigationPath = nameof(NextNavigationPath);
        public const string BackNavigationPath = nameof(BackNavigationPath);
        public const string BackNavigationParameters = nameof(BackNavigationParameters);
    }
}
