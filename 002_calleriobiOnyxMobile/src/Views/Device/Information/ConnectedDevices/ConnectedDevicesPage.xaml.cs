/*
 * Code-behind for a compiled XAML page built on TitlebarPage; it adds no logic beyond loading its
 * markup.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Chips;
using callerio.biOnyx.Mobile.Controls.Components;
using callerio.biOnyx.Mobile.Converters;
using callerio.biOnyx.Mobile.XamlExtensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.Information.ConnectedDevices
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectedDevicesPage : TitlebarPage
    {
        public ConnectedDevicesPage()
        {
            // Builds the controls declared in the XAML; any x:Name fields stay null until this
            // call returns.
            InitializeComponent();
        }
    }
}
