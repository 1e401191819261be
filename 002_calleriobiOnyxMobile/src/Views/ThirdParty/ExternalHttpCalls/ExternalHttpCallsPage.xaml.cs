using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.ExternalHttpCalls
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExternalHttpCallsPage : TitlebarPage
    {
        /// <summary>
        /// Lists the HTTP calls of one third-party integration; tapping one edits, confirms or
        /// removes it, as its modification state asks.
        /// </summary>
        public ExternalHttpCallsPage()
        {
            InitializeComponent();
        }
    }
}
