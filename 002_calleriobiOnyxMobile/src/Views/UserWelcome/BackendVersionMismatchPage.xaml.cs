/*
 * Code-behind for a compiled Xamarin.Forms XAML page that holds no logic of its own.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.UserWelcome
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BackendVersionMismatchPage
    {
        /// <summary>
        /// InitializeComponent builds the controls declared in the page's XAML.
        /// </summary>
        public BackendVersionMismatchPage() => InitializeComponent();
    }
}
