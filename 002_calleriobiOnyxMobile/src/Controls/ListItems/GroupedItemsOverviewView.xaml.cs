/*
 * Declares a Xamarin.Forms view whose code-behind only registers three bindable properties (an
 * overview view model, a sequence of grouped items and a spacing), plus a view model that carries
 * the same kind of data along with layout options. The view registers no property-changed
 * callbacks, so setting one of its properties only stores the value for bindings to read. The view
 * model starts with spacing 24 and FillAndExpand in both directions. Its setters raise change
 * notifications through Prism's SetProperty.
 */
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupedItemsOverviewView : ContentView
    {
        /// <summary>
        /// Holds a whole GroupedItemsOverviewViewModel, so a single binding can hand the view its
        /// items, spacing and layout options together; it is null by default.
        /// </summary>
        public static readonly BindableProperty GroupedItemsOverviewProperty =
                            BindableProperty.Create(
                                  propertyName: nameof(GroupedItemsOverview),
                                  returnType: typeof(GroupedItemsOverviewViewModel),
                                  declaringType: typeof(GroupedItemsOverviewView),
                                  defaultValue: null);

        /// <summary>
        /// Separate from the overview property, and nothing here keeps the two in step, so setting
        /// one leaves the other unchanged.
        /// </summary>
        public static readonly BindableProperty GroupedItemsProperty =
                    BindableProperty.Create(
                          propertyName: nameof(GroupedItems),
                          returnType: typeof(IEnumerable<GroupedItemViewModel>),
                          declaringType: typeof(GroupedItemsOverviewView),
                          defaultValue: null);

        public static readonly BindableProperty SpacingProperty =
                    BindableProperty.Create(
                          propertyName: nameof(Spacing),
                          returnType: typeof(double),
                          declaringType: typeof(GroupedItemsOverviewView),
                          defaultValue: null);

        public GroupedItemsOverviewViewModel GroupedItemsOverview
        {
            get => (GroupedItemsOverviewViewModel)GetValue(GroupedItemsOverviewProperty);
            set => SetValue(GroupedItemsOverviewProperty, value);
        }

        public IEnumerable<GroupedItemViewModel> GroupedItems
        {
            get => (IEnumerable<GroupedItemViewModel>)GetValue(GroupedItemsProperty);
            set => SetValue(GroupedItemsProperty, value);
        }

        public double Spacing {
            get => (double)GetValue(SpacingProperty);
            set => SetValue(SpacingProperty, value);
        }

        public GroupedItemsOverviewView()
        {
            // Builds the view's content from its XAML, which is compiled ahead of time as the
            // XamlCompilation attribute requests.
            InitializeComponent();
        }
    }


    /// <summary>
    /// Provides a Grouped Items Overview ViewModel
    /// </summary>
    public class GroupedItemsOverviewViewModel : BindableBase
    {
        /// <summary>
        /// The Default Spacing
        /// </summary>
        private const double DefaultSpacing = 24f;

        ///// <summary>
        ///// The <see cref="Spacing"/> backing field.
        ///// </summary>
        private double spacing;

        ///// <summary>
        ///// The <see cref="GroupedItems"/> backing field.
        ///// </summary>
        private ObservableCollection<GroupedItemViewModel> groupedItems;

        ///// <summary>
        ///// Gets or sets the <see cref="GroupedItemsOverviewView"/> horizontal options.
        ///// </summary>
        private LayoutOptions horizontalOptions;

        ///// <summary>
        ///// Gets or sets the <see cref="GroupedItemsOverviewView"/> vertical options.
        ///// </summary>
        private LayoutOptions verticalOptions;

        public double Spacing {
            get {
                return spacing;
            }
            set {
                // SetProperty raises PropertyChanged only when the new value differs, so assigning
                // 24 again notifies nothing.
                SetProperty(ref spacing, value);
            }
        }

        public ObservableCollection<GroupedItemViewModel> GroupedItems {
            get {
                return groupedItems;
            }
            set {
                // The collection reference is stored as given, not copied, so later Add or Remove
                // calls on the caller's collection are seen through it; null is accepted.
                SetProperty(ref groupedItems, value);
            }
        }

        public LayoutOptions HorizontalOptions {
            get {
                return horizontalOptions;
            }
            set {
                SetProperty(ref horizontalOptions, value);
            }
        }

        public LayoutOptions VerticalOptions {
            get {
                return verticalOptions;
            }
            set {
                SetProperty(ref verticalOptions, value);
            }
        }

        /// <summary>
        /// Because it is static, it is initialised before any constructor runs, even though it is
        /// declared after the properties.
        /// </summary>
        private static LayoutOptions defaultLayoutOption = LayoutOptions.FillAndExpand;

        /// <summary>
        /// All four assignments go through the property setters, but no handler can be attached
        /// yet, so these first notifications reach no one.
        /// </summary>
        public GroupedItemsOverviewViewModel(ObservableCollection<GroupedItemViewModel> groupedItems) {
            Spacing = DefaultSpacing;
            GroupedItems = groupedItems;
            HorizontalOptions = defaultLayoutOption;
            VerticalOptions = defaultLayoutOption;
        }


    }
}
