/*
 * Exposes item list, stack orientation and spacing as bindable properties so XAML can bind or
 * style them, then in the constructor loads the XAML content and replaces the view's control
 * template with one built from LoadDataTemplate.
 */
using System.Collections.Generic;
using Prism.Navigation.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListItemView : ContentView
    {
        /// <summary>
        /// The default is one List made when the type loads, so a view with nothing bound reads an
        /// empty sequence rather than null.
        /// </summary>
        public static readonly BindableProperty ListItemsProperty =
            BindableProperty.Create(nameof(ListItems), typeof(IEnumerable<ListItemViewModel>), typeof(ListItemView), new List<ListItemViewModel>());

        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(ListItemView), null);

        public static readonly BindableProperty SpacingProperty =
            BindableProperty.Create(nameof(Spacing), typeof(double), typeof(ListItemView), null);

        public double Spacing
        {
            get => (double) GetValue(SpacingProperty);
            set => SetValue(SpacingProperty, value);
        }

        public StackOrientation Orientation
        {
            get => (StackOrientation) GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public IEnumerable<ListItemViewModel> ListItems
        {
            get => (IEnumerable<ListItemViewModel>) GetValue(ListItemsProperty);
            set => SetValue(ListItemsProperty, value);
        }

        public ListItemView()
        {
            // This runs before the template is assigned, so the assignment below overrides any
            // ControlTemplate the XAML itself sets.
            InitializeComponent();

            // The same StackLayout as the XAML's, with the item template selector over the list
            // item loaders, so each entry gets the card its type asks for.
            ControlTemplate = new ControlTemplate(LoadDataTemplate);
        }
    }
}
