/*
 * Code-behind for a Chip subclass whose content is defined in compiled XAML.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Chips
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComfortModeChip : Chip
    {
        public ComfortModeChip()
        {
            // Applies the XAML markup to this chip.
            InitializeComponent();
        }
    }
}
