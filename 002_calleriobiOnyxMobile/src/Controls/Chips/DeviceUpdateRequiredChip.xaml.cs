/*
 * Code-behind for a Chip subclass whose content comes wholly from its XAML, compiled at build
 * time.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Chips
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceUpdateRequiredChip : Chip
    {
        public DeviceUpdateRequiredChip()
        {
            // Builds the XAML-defined content; named elements from the markup do not exist before
            // this call.
            InitializeComponent();
        }
    }
}
