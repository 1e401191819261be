using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListItemView : ContentView
    {
        public ListItemView()
        {
            // Builds the card template; its bindings expect a ListItemViewModel as binding
            // context.
            InitializeComponent();
        }
    }
}
