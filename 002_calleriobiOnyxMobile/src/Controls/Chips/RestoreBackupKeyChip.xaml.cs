/*
 * Code-behind for a chip whose visuals come from the XAML half of this partial class, compiled at
 * build time.
 */
using Xamarin.Forms.Xaml;
using XamlExtensions = callerio.biOnyx.Mobile.XamlExtensions;


namespace callerio.biOnyx.Mobile.Controls.Chips
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RestoreBackupKeyChip
    {
        public RestoreBackupKeyChip()
        {
            // Builds the elements declared in the XAML; any named element is null until this runs.
            InitializeComponent();
        }
    }
}
