/*
 * Code-behind for the local-mode welcome page, whose constructor only builds the XAML-defined
 * view, compiled ahead of time.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.WelcomeLocalMode
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomeLocalModePage
    {
        public WelcomeLocalModePage()
        {
            InitializeComponent();
        }
    }
}
