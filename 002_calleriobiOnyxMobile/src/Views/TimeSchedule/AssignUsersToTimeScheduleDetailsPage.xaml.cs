/*
 * Code-behind for a ListPage-derived XAML page that is excluded from coverage and adds no logic
 * beyond loading its compiled markup.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.XamlExtensions;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.TimeSchedule;

[ExcludeFromCodeCoverage]
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AssignUsersToTimeScheduleDetailsPage : ListPage
{
    public AssignUsersToTimeScheduleDetailsPage()
    {
        // Builds the controls declared in the XAML, so it must run before any named element is
        // accessed.
        InitializeComponent();
    }
}
