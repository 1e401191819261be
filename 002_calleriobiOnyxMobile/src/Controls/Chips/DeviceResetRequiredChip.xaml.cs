/*
 * Chip control whose content comes from its paired XAML, compiled at build time rather than parsed
 * at runtime.
 */
using System.Diagnostics.CodeAnalysis;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Chips
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceResetRequiredChip : Chip
    {
        public DeviceResetRequiredChip()
        {
            // Builds the elements declared in the XAML; named elements are unset until this runs.
            InitializeComponent();
        }
    }
}
