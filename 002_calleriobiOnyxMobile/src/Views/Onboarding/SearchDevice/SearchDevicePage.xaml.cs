/*
 * Code-behind for a compiled-XAML page built on TitlebarPage, excluded from code coverage; its
 * constructor only loads the page's markup.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.SearchDevice
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchDevicePage : TitlebarPage
    {
        public SearchDevicePage()
        {
            InitializeComponent();
        }
    }
}
