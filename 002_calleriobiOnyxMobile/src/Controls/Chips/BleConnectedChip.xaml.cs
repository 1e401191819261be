/*
 * A Chip subclass built from compiled XAML and excluded from code-coverage measurement.
 */
using callerio.biOnyx.Mobile.XamlExtensions;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Chips
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BleConnectedChip : Chip
    {
        public BleConnectedChip()
        {
            // Loads the XAML-defined content into this chip when it is constructed.
            InitializeComponent();
        }
    }
}
