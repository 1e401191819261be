/*
 * Code-behind for a page built from compiled XAML, adding no logic of its own.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.Search;

[XamlCompilation(XamlCompilationOptions.Compile)]
[ExcludeFromCodeCoverage]
public partial class SearchDeviceForBleUpdatePage : TitlebarPage
{
    public SearchDeviceForBleUpdatePage()
    {
        // Builds the controls declared in the XAML; fields named in markup stay null until this
        // runs.
        InitializeComponent();
    }
}
