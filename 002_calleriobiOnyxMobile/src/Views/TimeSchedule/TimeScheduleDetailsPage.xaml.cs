/*
 * Code-behind for a XAML page deriving from ListPage that adds nothing beyond loading its compiled
 * markup.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.TimeSchedule
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeScheduleDetailsPage : ListPage
    {
        public TimeScheduleDetailsPage()
        {
            // Builds the controls declared in the XAML; without this call the page shows none of
            // its markup.
            InitializeComponent();
        }
    }
}
