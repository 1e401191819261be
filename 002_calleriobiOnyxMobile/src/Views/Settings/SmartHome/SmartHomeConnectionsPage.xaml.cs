/*
 * Xamarin.Forms page code-behind, derived from TitlebarPage, whose content comes from compiled
 * XAML.
 */
using System.Diagnostics.CodeAnalysis;

using callerio.biOnyx.Mobile.Common.Pages;

using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Settings.SmartHome {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class SmartHomeConnectionsPage : TitlebarPage {
        public SmartHomeConnectionsPage() {
            // Builds the controls declared in this page's XAML; named elements stay null until it
            // runs.
            InitializeComponent();
        }
    }
}
