/*
 * A reusable view whose constructor loads its XAML markup, and which exposes a grouped item
 * collection and a spacing value as bindable properties so pages can set or bind them; both
 * properties bind two-way.
 */
using System.Collections.ObjectModel;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupedItemView : ContentView
    {

        /// <summary>
        /// Two-way mode means a collection assigned from inside the view is written back to the
        /// bound source property.
        /// </summary>
        public static readonly BindableProperty GroupedItemsProperty = BindableProperty.Create(nameof(GroupedItems), typeof(ObservableCollection<GroupedItemViewModel>), typeof(GroupedItemView), new ObservableCollection<GroupedItemViewModel>(), BindingMode.TwoWay);
        public ObservableCollection<GroupedItemViewModel> GroupedItems
        {
            get => (ObservableCollection<GroupedItemViewModel>)GetValue(GroupedItemsProperty);
            set => SetValue(GroupedItemsProperty, value);
        }

        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(GroupedItemView), null, BindingMode.TwoWay);
        public double Spacing
        {
            get => (double)GetValue(SpacingProperty);
            set => SetValue(SpacingProperty, value);
        }

        public GroupedItemView()
        {
            // Loads the compiled markup; elements named in the XAML exist only after this call.
            InitializeComponent();
        }
    }
}
