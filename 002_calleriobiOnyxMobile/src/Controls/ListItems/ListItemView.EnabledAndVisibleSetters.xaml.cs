using callerio.biOnyx.Mobile.Controls.Cards;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ImageSource = Xamarin.Forms.ImageSource;

namespace callerio.biOnyx.Mobile.Controls.ListItems;

[XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class ListItemView
{
    /// <summary>
    ///   A property to set if list item is enabled. In addition list item grays out elements 
    /// </summary>
    public bool IsEnabled { set => SetEnabled(value); }

    /// <summary>
    ///   A property to set if list item is visible.
    /// </summary>
    public bool IsVisible { set => SetVisible(value); }
}
