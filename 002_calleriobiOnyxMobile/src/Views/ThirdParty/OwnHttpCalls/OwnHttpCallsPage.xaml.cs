using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.OwnHttpCalls
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OwnHttpCallsPage : TitlebarPage
    {
        /// <summary>
        /// Lists the system's own HTTP calls, with adding one while the system's limit allows it.
        /// </summary>
        public OwnHttpCallsPage()
        {
            InitializeComponent();
        }
    }
}
