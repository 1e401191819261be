/*
 * Code-behind for a XAML-defined chip that subclasses Chip and whose markup is compiled at build
 * time.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Chips
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeScheduleAssignedChip : Chip
    {
        public TimeScheduleAssignedChip()
        {
            // Loads the paired XAML; elements named in the markup stay null until this runs.
            InitializeComponent();
        }
    }
}
