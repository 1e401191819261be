/*
 * Code-behind for a XAML page, compiled ahead of time and excluded from coverage, that only loads
 * its markup.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.TimeSchedule
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditTimeWindowPage
    {
        public EditTimeWindowPage()
        {
            // Builds the controls declared in the page's XAML; the page stays empty if this call
            // is removed.
            InitializeComponent();
        }
    }
}
