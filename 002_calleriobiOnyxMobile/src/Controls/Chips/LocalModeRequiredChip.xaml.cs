/*
 * Code-behind for another Chip whose content is likewise built from compiled XAML in its
 * constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Chips
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocalModeRequiredChip : Chip
    {
        public LocalModeRequiredChip()
        {
            InitializeComponent();
        }
    }
}
