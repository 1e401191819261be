/*
 * Code-behind for a wizard step page; its content comes from compiled XAML, and the class adds no
 * logic.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Users.NewUser.AddToGroup
{
    /// <summary>
    /// AddToGroupPage, is not have to code-behind.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddToGroupPage : WizardStepPage
    {

        public AddToGroupPage()
        {
            // Builds the page from its XAML, so controls named there are only usable after this
            // call.
            InitializeComponent();
        }
    }
}
