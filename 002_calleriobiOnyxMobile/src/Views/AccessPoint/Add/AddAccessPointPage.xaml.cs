/*
 * Code-behind for a Xamarin.Forms page built on TitlebarPage, whose constructor only loads the
 * layout declared in XAML, compiled ahead of time as the XamlCompilation attribute requests.
 */
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Components;
using callerio.biOnyx.Mobile.Converters;
using callerio.biOnyx.Mobile.Views.AccessPoint.Add;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using FFImageLoading.Forms;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Add
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddAccessPointPage : Common.Pages.TitlebarPage
    {
        public AddAccessPointPage()
        {
            // Builds the controls declared in the page's XAML; any x:Name fields stay null until
            // this call returns, so code touching them must come after it.
            InitializeComponent();
        }
    }
}
