/*
 * Code-behind for the time schedule overview page; its constructor only builds the compiled XAML
 * layout declared for it.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.TimeSchedule
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeScheduleOverviewPage : Common.Pages.TitlebarPage
    {
        public TimeScheduleOverviewPage()
        {
            InitializeComponent();
        }
    }
}
