/*
 * Builds a CollectionView wrapped in a RefreshView, makes that the page content, then passes each
 * list setting from the page's own bindable properties to those two controls through bindings
 * whose source is the page itself. A view model therefore binds to the page properties, and the
 * values flow on to the inner controls without them ever seeing the binding context. IsRefreshing
 * is the only value that also flows back, and OuterFooterView is the only one copied by a change
 * callback instead of a binding.
 */
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Common.Pages
{
    /// <summary>
    /// A title bar page whose content is a pull-to-refresh list. HeaderView and FooterView scroll
    /// with the items; OuterHeaderView (from <see cref="TitlebarPage"/>) and OuterFooterView stay
    /// fixed above and below the list.
    /// </summary>
    public class ListPage : TitlebarPage
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListPage));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ListPage));

        /// <summary>
        /// Without a value the items run in a single vertical column.
        /// </summary>
        public static readonly BindableProperty ItemsLayoutProperty =
            BindableProperty.Create(nameof(ItemsLayout), typeof(IItemsLayout), typeof(ListPage), LinearItemsLayout.Vertical);

        public static readonly BindableProperty GroupHeaderTemplateProperty =
            BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(ListPage));

        public static readonly BindableProperty IsGroupedProperty =
            BindableProperty.Create(nameof(IsGrouped), typeof(bool), typeof(ListPage), false);

        public static readonly BindableProperty EmptyViewProperty =
            BindableProperty.Create(nameof(EmptyView), typeof(object), typeof(ListPage));

        public static readonly BindableProperty HeaderViewProperty =
            BindableProperty.Create(nameof(HeaderView), typeof(object), typeof(ListPage));

        public static readonly BindableProperty FooterViewProperty =
            BindableProperty.Create(nameof(FooterView), typeof(object), typeof(ListPage));

        /// <summary>
        /// The callback runs only when the value actually changes, so until OuterFooterView is set
        /// the inherited Footer keeps whatever it was given; setting it back to null clears the
        /// footer.
        /// </summary>
        public static readonly BindableProperty OuterFooterViewProperty =
            BindableProperty.Create(nameof(OuterFooterView), typeof(View), typeof(ListPage), propertyChanged: OnOuterFooterViewChanged);

        /// <summary>
        /// Two-way by default, so a view model bound without naming a mode still learns when a pull
        /// gesture starts refreshing.
        /// </summary>
        public static readonly BindableProperty IsRefreshingProperty =
            BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListPage), false, BindingMode.TwoWay);

        public static readonly BindableProperty RefreshCommandProperty =
            BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListPage));

        public ListPage()
        {
            // Every binding below uses the page as its source, not the binding context, so they
            // keep working whatever the page's BindingContext is.
            var collectionView = new CollectionView();
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(this.ItemsSource), source: this));
            collectionView.SetBinding(ItemsView.ItemTemplateProperty, new Binding(nameof(this.ItemTemplate), source: this));
            collectionView.SetBinding(StructuredItemsView.ItemsLayoutProperty, new Binding(nameof(this.ItemsLayout), source: this));
            collectionView.SetBinding(GroupableItemsView.GroupHeaderTemplateProperty, new Binding(nameof(this.GroupHeaderTemplate), source: this));
            collectionView.SetBinding(GroupableItemsView.IsGroupedProperty, new Binding(nameof(this.IsGrouped), source: this));
            collectionView.SetBinding(ItemsView.EmptyViewProperty, new Binding(nameof(this.EmptyView), source: this));
            collectionView.SetBinding(StructuredItemsView.HeaderProperty, new Binding(nameof(this.HeaderView), source: this));
            collectionView.SetBinding(StructuredItemsView.FooterProperty, new Binding(nameof(this.FooterView), source: this));

            var refreshView = new RefreshView { Content = collectionView };
            // When the user pulls, the refresh view sets this to true and runs RefreshCommand; the
            // value travels back through the page to the view model, which must set it to false
            // again to hide the spinner.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding(nameof(this.IsRefreshing), BindingMode.TwoWay, source: this));
            refreshView.SetBinding(RefreshView.CommandProperty, new Binding(nameof(this.RefreshCommand), source: this));

            // Replaces any content set earlier; a derived page that sets Content itself would drop
            // the list and all these bindings.
            this.Content = refreshView;
        }

        /// <summary>
        /// Passed straight to the collection view; assigning a new collection redraws the list, and
        /// an observable collection also updates it item by item.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get => (IEnumerable)this.GetValue(ItemsSourceProperty);
            set => this.SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)this.GetValue(ItemTemplateProperty);
            set => this.SetValue(ItemTemplateProperty, value);
        }

        public IItemsLayout ItemsLayout
        {
            get => (IItemsLayout)this.GetValue(ItemsLayoutProperty);
            set => this.SetValue(ItemsLayoutProperty, value);
        }

        public DataTemplate GroupHeaderTemplate
        {
            get => (DataTemplate)this.GetValue(GroupHeaderTemplateProperty);
            set => this.SetValue(GroupHeaderTemplateProperty, value);
        }

        public bool IsGrouped
        {
            get => (bool)this.GetValue(IsGroupedProperty);
            set => this.SetValue(IsGroupedProperty, value);
        }

        /// <summary>
        /// May be a string or a view; the collection view shows it while ItemsSource has no items.
        /// </summary>
        public object EmptyView
        {
            get => this.GetValue(EmptyViewProperty);
            set => this.SetValue(EmptyViewProperty, value);
        }

        /// <summary>
        /// Scrolls with the items, above them.
        /// </summary>
        public object HeaderView
        {
            get => this.GetValue(HeaderViewProperty);
            set => this.SetValue(HeaderViewProperty, value);
        }

        /// <summary>
        /// Scrolls with the items, below them.
        /// </summary>
        public object FooterView
        {
            get => this.GetValue(FooterViewProperty);
            set => this.SetValue(FooterViewProperty, value);
        }

        /// <summary>
        /// Stays fixed below the list; it is shown in the title bar page's footer.
        /// </summary>
        public View OuterFooterView
        {
            get => (View)this.GetValue(OuterFooterViewProperty);
            set => this.SetValue(OuterFooterViewProperty, value);
        }

        public bool IsRefreshing
        {
            get => (bool)this.GetValue(IsRefreshingProperty);
            set => this.SetValue(IsRefreshingProperty, value);
        }

        public ICommand RefreshCommand
        {
            get => (ICommand)this.GetValue(RefreshCommandProperty);
            set => this.SetValue(RefreshCommandProperty, value);
        }

        /// <summary>
        /// Copies the new view, or null, into the inherited Footer; a value set on Footer directly
        /// lasts only until OuterFooterView next changes and overwrites it.
        /// </summary>
        private static void OnOuterFooterViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ListPage)bindable).Footer = (View)newValue;
        }
    }
}
