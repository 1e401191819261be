using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListItemView : ContentView
    {
        /// <summary>
        /// Visuals and tap command come from ListItemViewModel bindings declared in XAML.
        /// </summary>
        public ListItemView()
        {
            // Must run first; named elements are null until XAML loads.
            InitializeComponent();
        }
    }
}
