/*
 * Code-behind for a wizard step page whose markup is compiled at build time and carries no logic
 * of its own.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Users.NewAdmin.AddAdminToGroup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class AddAdminToGroupPage : WizardStepPage
    {
        public AddAdminToGroupPage()
        {
            // Builds the controls declared in the page's XAML; named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
