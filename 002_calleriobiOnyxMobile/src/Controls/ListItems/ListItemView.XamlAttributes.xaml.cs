using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Controls\\ListItems\\ListItemView.xaml")]
    public partial class ListItemView : global::Xamarin.Forms.ContentView
    {
    }
}
