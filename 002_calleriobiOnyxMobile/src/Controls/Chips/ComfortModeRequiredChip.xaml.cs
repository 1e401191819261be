/*
 * Chip subclass whose content comes from XAML compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Chips
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComfortModeRequiredChip : Chip
    {
        public ComfortModeRequiredChip()
        {
            // Applies its XAML markup.
            InitializeComponent();
        }
    }
}
