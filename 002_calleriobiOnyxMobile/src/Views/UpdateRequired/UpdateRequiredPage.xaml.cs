/*
 * Code-behind for a XAML page, excluded from code coverage, whose constructor only loads the
 * page's compiled markup.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.UpdateRequired
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateRequiredPage
    {
        public UpdateRequiredPage()
        {
            // Builds the page's XAML-declared controls, which stay unavailable until this call.
            InitializeComponent();
        }
    }
}
