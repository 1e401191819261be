/*
 * Code-behind for a chip whose appearance and content come entirely from its XAML; the constructor
 * only loads that markup.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Chips
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "Xamarin")]
    public partial class SmartLivingChip : Chip
    {
        public SmartLivingChip()
        {
            InitializeComponent();
        }
    }
}
