/*
 * Code-behind for a titlebar page. Its constructor only loads the compiled XAML layout, and the
 * page holds no logic of its own.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Add.AddAccessPointSuccess
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddAccessPointSuccessPage : Common.Pages.TitlebarPage
    {
        public AddAccessPointSuccessPage()
        {
            InitializeComponent();
        }
    }
}
