/*
 * Loads the page's XAML markup at runtime, then looks up the root element by name and keeps it in
 * a field for code-behind use.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Settings.SmartHome
{
    public partial class SmartHomeConnectionsPage : TitlebarPage
    {
        private TitlebarPage SmartHomeConnectionsPageRoot;

        private void __InitComponentRuntime()
        {
            this.LoadFromXaml(typeof(SmartHomeConnectionsPage));
            // This lookup must follow LoadFromXaml, because the name only exists once the markup
            // is loaded.
            SmartHomeConnectionsPageRoot = this.FindByName<TitlebarPage>("SmartHomeConnectionsPageRoot");
        }
    }
}
