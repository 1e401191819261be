/*
 * Code-behind for another XAML-defined Chip subclass that adds nothing beyond loading its
 * build-time-compiled markup.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Chips
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserGroupChip : Chip
    {
        public UserGroupChip()
        {
            // Must run first in the constructor so that children declared in the markup exist.
            InitializeComponent();
        }
    }
}
