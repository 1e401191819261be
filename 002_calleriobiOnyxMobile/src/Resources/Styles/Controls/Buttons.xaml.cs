/*
 * Code-behind for a compiled XAML resource dictionary whose entries come from its paired markup.
 */
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Resources.Styles.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Buttons : Xamarin.Forms.ResourceDictionary
    {
        public Buttons()
        {
            // Loads the markup's entries; without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
