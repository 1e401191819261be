/*
 * Code-behind of the system choice page; its constructor only builds the XAML-compiled view.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.SystemChoice;

[ExcludeFromCodeCoverage]
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SystemChoicePage
{
    public SystemChoicePage()
    {
        InitializeComponent();
    }
}
