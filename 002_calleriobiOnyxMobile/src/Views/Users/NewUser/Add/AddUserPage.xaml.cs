/*
 * Code-behind for a wizard step page whose layout comes from its XAML; the constructor only builds
 * that layout.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Users.NewUser.Add
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class AddUserPage : WizardStepPage
    {
        public AddUserPage()
        {
            // This creates the controls declared in the XAML, so any access to them must come
            // after this call.
            InitializeComponent();
        }
    }
}
