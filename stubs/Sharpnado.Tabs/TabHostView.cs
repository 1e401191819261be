// Stands in for Sharpnado.Tabs' TabHostView (a Forms view; no renderer): a row of tabs of which
// one is selected; a tap on a selectable tab selects it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Sharpnado.Tabs
{
    /// <summary>
    /// A row of <see cref="TabItem"/>s, given as children or made from <see cref="ItemsSource"/>
    /// with <see cref="ItemTemplate"/>. <see cref="SelectedIndex"/> and the tabs' IsSelected follow
    /// each other.
    /// </summary>
    [ContentProperty(nameof(Tabs))]
    public class TabHostView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(TabHostView), null,
            propertyChanged: (b, o, n) => ((TabHostView)b).BuildTabsFromItems());

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(TabHostView), null,
            propertyChanged: (b, o, n) => ((TabHostView)b).BuildTabsFromItems());

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(TabHostView), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((TabHostView)b).OnSelectedIndexChanged((int)n));

        /// <summary>
        /// Tabs always sit in a horizontal stack, each at its own width, whereas Sharpnado's
        /// TabHostView can spread fixed tabs evenly across its width.
        /// </summary>
        private readonly StackLayout row = new StackLayout { Orientation = StackOrientation.Horizontal };
        private readonly ObservableCollection<TabItem> tabs = new ObservableCollection<TabItem>();

        public TabHostView()
        {
            this.tabs.CollectionChanged += (s, e) => this.LayOutTabs();
            this.Content = this.row;
        }

        public event EventHandler<SelectedPositionChangedEventArgs> SelectedTabIndexChanged;

        public IList<TabItem> Tabs => this.tabs;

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

        private void BuildTabsFromItems()
        {
            if (this.ItemsSource == null || this.ItemTemplate == null)
            {
                return;
            }

            this.tabs.Clear();
            foreach (var item in this.ItemsSource)
            {
                if (this.ItemTemplate.CreateContent() is TabItem tab)
                {
                    tab.BindingContext = item;
                    this.tabs.Add(tab);
                }
            }
        }

        private void LayOutTabs()
        {
            this.row.Children.Clear();
            foreach (var tab in this.tabs)
            {
                if (tab.GestureRecognizers.Count == 0)
                {
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += (s, e) => this.OnTabTapped((TabItem)s);
                    tab.GestureRecognizers.Add(tap);
                    tab.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(TabItem.IsSelected) && ((TabItem)s).IsSelected)
                        {
                            this.SelectedIndex = this.tabs.IndexOf((TabItem)s);
                        }
                    };
                }

                this.row.Children.Add(tab);
            }

            var selected = this.tabs.FirstOrDefault(t => t.IsSelected);
            if (selected != null)
            {
                this.SelectedIndex = this.tabs.IndexOf(selected);
            }
        }

        private void OnTabTapped(TabItem tab)
        {
            if (tab.IsSelectable)
            {
                this.SelectedIndex = this.tabs.IndexOf(tab);
            }
        }

        private void OnSelectedIndexChanged(int index)
        {
            for (var i = 0; i < this.tabs.Count; i++)
            {
                this.tabs[i].IsSelected = i == index;
            }

            this.SelectedTabIndexChanged?.Invoke(this, new SelectedPositionChangedEventArgs(index));
        }
    }
}
