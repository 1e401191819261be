/*
 * Code-behind for a compiled-XAML onboarding page built on TitlebarPage, whose layout comes from
 * its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using callerio.biOnyx.Mobile.Common;
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;

namespace callerio.biOnyx.Mobile.Views.Onboarding.SelectDevice
{
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class SelectDevicePage : TitlebarPage
    {
        public SelectDevicePage()
        {
            // Builds the XAML-defined elements; named controls stay null until this generated call
            // has run.
            InitializeComponent();
        }
    }
}
