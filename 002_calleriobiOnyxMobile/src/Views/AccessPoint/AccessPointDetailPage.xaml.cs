/*
 * Code-behind for a XAML-compiled page excluded from coverage; its constructor just loads the
 * layout.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.AccessPoint
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccessPointDetailPage
    {
        public AccessPointDetailPage()
        {
            // This generated call builds the controls declared in the XAML; skipping it leaves the
            // page empty.
            InitializeComponent();
        }
    }
}
