/*
 * Code-behind for a titlebar page built from XAML compiled at build time; it only loads that
 * markup.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Function.AssignFunction.AssignFunctionSuccess;

[ExcludeFromCodeCoverage]
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AssignFunctionSuccessPage : TitlebarPage
{
    public AssignFunctionSuccessPage()
    {
        // Creates the XAML-declared controls; named elements stay null until this runs.
        InitializeComponent();
    }
}
