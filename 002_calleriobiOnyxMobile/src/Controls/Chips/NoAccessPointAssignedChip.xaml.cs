/*
 * Code-behind for a chip whose layout is defined in XAML compiled at build time; code coverage
 * tools skip this class.
 */
using Xamarin.Forms.Xaml;
using XamlExtensions = callerio.biOnyx.Mobile.XamlExtensions;


namespace callerio.biOnyx.Mobile.Controls.Chips
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoAccessPointAssignedChip
    {
        public NoAccessPointAssignedChip()
        {
            InitializeComponent();
        }
    }
}
