// Stands in for PanCardView's CardsView (the base of its card views). No renderer or swipe here:
// the view shows the selected item through ItemTemplate, with its child controls (arrows) beside it.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using PanCardView.Extensions;
using Xamarin.Forms;

namespace PanCardView
{
    /// <summary>
    /// Shows one item of <see cref="ItemsSource"/> at a time; <see cref="SelectedIndex"/> and
    /// <see cref="SelectedItem"/> follow each other. The child views (the arrow controls) are laid
    /// over the card.
    /// </summary>
    [ContentProperty(nameof(Children))]
    public class CardsView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(CardsView), null,
            propertyChanged: (b, o, n) => ((CardsView)b).OnItemsSourceChanged(o as IEnumerable, n as IEnumerable));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(CardsView), null,
            propertyChanged: (b, o, n) => ((CardsView)b).ShowSelectedItem());

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(CardsView), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CardsView)b).OnSelectedIndexChanged());

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            nameof(SelectedItem), typeof(object), typeof(CardsView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CardsView)b).OnSelectedItemChanged());

        public static readonly BindableProperty ItemsCountProperty = BindableProperty.Create(
            nameof(ItemsCount), typeof(int), typeof(CardsView), 0);

        public static readonly BindableProperty IsCyclicalProperty = BindableProperty.Create(
            nameof(IsCyclical), typeof(bool), typeof(CardsView), false);

        private readonly Grid layout = new Grid();
        private readonly ContentView card = new ContentView();
        private bool syncing;

        public CardsView()
        {
            this.Children = new ObservableCollection<View>();
            ((ObservableCollection<View>)this.Children).CollectionChanged += (s, e) => this.LayOutChildren();
            this.layout.Children.Add(this.card);
            this.Content = this.layout;
        }

        public IList<View> Children { get; }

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

        public int SelectedIndex
        {
            get => (int)this.GetValue(SelectedIndexProperty);
            set => this.SetValue(SelectedIndexProperty, value);
        }

        public object SelectedItem
        {
            get => this.GetValue(SelectedItemProperty);
            set => this.SetValue(SelectedItemProperty, value);
        }

        /// <summary>Gets the number of items in <see cref="ItemsSource"/>.</summary>
        public int ItemsCount
        {
            get => (int)this.GetValue(ItemsCountProperty);
            private set => this.SetValue(ItemsCountProperty, value);
        }

        /// <summary>Gets or sets whether moving past the last item comes back to the first.</summary>
        public bool IsCyclical
        {
            get => (bool)this.GetValue(IsCyclicalProperty);
            set => this.SetValue(IsCyclicalProperty, value);
        }

        /// <summary>Moves the selection by <paramref name="step"/> items (what a swipe or an arrow does).</summary>
        public void Move(int step)
        {
            var count = this.ItemsCount;
            if (count == 0)
            {
                return;
            }

            var index = this.SelectedIndex + step;
            if (this.IsCyclical)
            {
                index = ((index % count) + count) % count;
            }

            if (index >= 0 && index < count)
            {
                this.SelectedIndex = index;
            }
        }

        private void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            if (oldItems is INotifyCollectionChanged oldObservable)
            {
                oldObservable.CollectionChanged -= this.OnItemsChanged;
            }

            if (newItems is INotifyCollectionChanged newObservable)
            {
                newObservable.CollectionChanged += this.OnItemsChanged;
            }

            this.OnItemsChanged(this, null);
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.ItemsCount = this.ItemsSource?.Count() ?? 0;
            if (this.SelectedItem != null && this.IndexOf(this.SelectedItem) >= 0)
            {
                this.OnSelectedItemChanged();
            }
            else
            {
                this.OnSelectedIndexChanged();
            }
        }

        private void OnSelectedIndexChanged()
        {
            if (this.syncing)
            {
                return;
            }

            this.syncing = true;
            this.SelectedItem = this.ItemAt(this.SelectedIndex);
            this.syncing = false;
            this.ShowSelectedItem();
        }

        private void OnSelectedItemChanged()
        {
            if (this.syncing)
            {
                return;
            }

            var index = this.IndexOf(this.SelectedItem);
            this.syncing = true;
            if (index >= 0)
            {
                this.SelectedIndex = index;
            }

            this.syncing = false;
            this.ShowSelectedItem();
        }

        private void ShowSelectedItem()
        {
            var item = this.ItemAt(this.SelectedIndex);
            if (item == null || this.ItemTemplate == null)
            {
                this.card.Content = null;
                return;
            }

            var template = this.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : this.ItemTemplate;
            // This stub builds a new card view from the template on every change of selection or
            // template and prepares no neighbouring cards. PanCardView keeps card views for reuse
            // and builds the cards next to the current one for swiping.
            var view = template.CreateContent() as View;
            if (view != null)
            {
                view.BindingContext = item;
            }

            this.card.Content = view;
        }

        private void LayOutChildren()
        {
            this.layout.Children.Clear();
            this.layout.Children.Add(this.card);
            foreach (var child in this.Children)
            {
                this.layout.Children.Add(child);
            }
        }

        private object ItemAt(int index)
        {
            if (index < 0 || this.ItemsSource == null)
            {
                return null;
            }

            var i = 0;
            foreach (var item in this.ItemsSource)
            {
                if (i++ == index)
                {
                    return item;
                }
            }

            return null;
        }

        private int IndexOf(object value)
        {
            if (value == null || this.ItemsSource == null)
            {
                return -1;
            }

            var i = 0;
            foreach (var item in this.ItemsSource)
            {
                if (Equals(item, value))
                {
                    return i;
                }

                i++;
            }

            return -1;
        }
    }
}
