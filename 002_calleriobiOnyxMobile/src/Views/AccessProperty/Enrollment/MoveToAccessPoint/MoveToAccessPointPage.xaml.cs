/*
 * Code-behind for a XAML-compiled Xamarin.Forms page, excluded from coverage, whose constructor
 * only loads its markup.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.MoveToAccessPoint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class MoveToAccessPointPage
    {
        public MoveToAccessPointPage()
        {
            // Must run first, because controls declared in the XAML are null until this loads
            // them.
            InitializeComponent();
        }
    }
}
