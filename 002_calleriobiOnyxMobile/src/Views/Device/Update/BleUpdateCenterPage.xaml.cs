/*
 * Code-behind for a compiled-XAML Xamarin.Forms page, left out of code coverage; its constructor
 * only builds the XAML-defined layout.
 */
using Prism.Navigation;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.Update
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BleUpdateCenterPage
    {
        public BleUpdateCenterPage()
        {
            // Creates the controls declared in the XAML, so it must run before any of them are
            // used.
            InitializeComponent();
        }
    }
}
