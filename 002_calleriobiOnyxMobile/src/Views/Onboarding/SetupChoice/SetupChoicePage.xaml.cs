/*
 * Code-behind for a title-bar page whose XAML layout is compiled at build time.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.SetupChoice
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class SetupChoicePage : TitlebarPage
    {
        public SetupChoicePage()
        {
            // Builds the controls declared in the paired XAML before anything uses them.
            InitializeComponent();
        }
    }
}
