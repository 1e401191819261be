/*
 * A Chip subclass whose content comes from its paired XAML, compiled at build time.
 */
using callerio.biOnyx.Mobile.XamlExtensions;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Chips
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlexaActionRequiredChip : Chip
    {
        public AlexaActionRequiredChip()
        {
            // Applies the generated XAML layout; omitting it leaves the chip without its markup.
            this.InitializeComponent();
        }
    }
}
