/*
 * Code-behind for an export system mapping page: its constructor builds the compiled XAML layout
 * on a titlebar page base.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.SystemMapping
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    
    public partial class ExportSystemMappingPage : Common.Pages.TitlebarPage
    {
        
        public ExportSystemMappingPage()
        {
            // Builds the page's controls from its compiled XAML.
            InitializeComponent();
        }
    }
}
