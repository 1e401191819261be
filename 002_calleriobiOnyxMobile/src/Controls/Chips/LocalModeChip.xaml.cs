/*
 * Code-behind for a Chip whose layout is defined in compiled XAML and is left out of coverage
 * measurement.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Chips
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocalModeChip : Chip
    {
        public LocalModeChip()
        {
            // Builds the XAML-declared child elements into this instance.
            InitializeComponent();
        }
    }
}
