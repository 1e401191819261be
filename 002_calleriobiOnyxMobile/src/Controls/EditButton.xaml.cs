/*
 * An image button whose appearance is defined in compiled XAML markup and excluded from code
 * coverage.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditButton : ImageButton
    {
        public EditButton()
        {
            // Loads the compiled XAML; without this call the markup's settings are never applied.
            InitializeComponent();
        }
    }
}
