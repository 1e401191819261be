/*
 * Code-behind for a Xamarin.Forms page built on TitlebarPage; its XAML is compiled at build time.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Add.SelectIcon
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectIconPage : TitlebarPage
    {
        #region Constructors

        public SelectIconPage()
        {
            // Builds the XAML-defined layout; named elements stay null until this runs.
            this.InitializeComponent();
        }

        #endregion
    }
}
