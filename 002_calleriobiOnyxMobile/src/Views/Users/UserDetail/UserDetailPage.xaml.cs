/*
 * Xamarin.Forms code-behind for a DetailPage subclass whose XAML is compiled at build time and
 * loaded in the constructor.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace callerio.biOnyx.Mobile.Views.Users.UserDetail
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserDetailPage : DetailPage
    {
        public UserDetailPage() : base()
        {
            // Builds the controls declared in the paired XAML, so nothing may use them before this
            // call.
            InitializeComponent();
        }
    }
}
