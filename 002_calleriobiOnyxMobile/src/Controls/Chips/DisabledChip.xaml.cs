/*
 * Code-behind for a Chip subclass defined only by compiled XAML and excluded from code coverage
 * measurement.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Chips
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisabledChip : Chip
    {
        public DisabledChip()
        {
            // Creates the elements declared in the XAML, which any later constructor code would
            // rely on.
            InitializeComponent();
        }
    }
}
