/*
 * Code-behind for a XAML page built on TitlebarPage, with no logic beyond loading its compiled
 * layout.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Restore
{
  [ExcludeFromCodeCoverage]
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class NoBackupCodePage : TitlebarPage
  {
    public NoBackupCodePage()
    {
      // Creates the controls declared in the paired XAML file.
      InitializeComponent();
    }
  }
}
