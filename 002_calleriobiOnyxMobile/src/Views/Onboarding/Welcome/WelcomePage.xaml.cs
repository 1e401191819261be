using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.Welcome
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : TitlebarPage
    {
        #region ---Initialization---

        /// <summary>
        /// Initializes a new instance of the <see cref="WelcomePage"/> class.
        /// </summary>
        public WelcomePage()
        {
            // Builds the XAML layout; the Continue button's ContinueCommand binding resolves only
            // once a BindingContext providing it is set.
            InitializeComponent();
        }

        #endregion
    }
}
