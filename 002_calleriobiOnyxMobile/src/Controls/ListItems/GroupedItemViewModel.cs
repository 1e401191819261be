/*
 * A bindable view model for one group of list items, holding its layout values, a header title, a
 * style key and the item view models. The constructor applies defaults, shows the header only when
 * a title is given and shows the group only when items exist. It then subscribes to the
 * collection's changes and to each item's PropertyChanged. Collection changes make IsVisible
 * follow whether the list has items, and an item's IsVisible change empties and refills the list
 * in the same order. LabelStyle resolves LabelKey from application resources and copies Margin and
 * Padding from that style's chain into this model.
 */
using Prism.Mvvm;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
    public class GroupedItemViewModel : BindableBase
    {
        /// <summary>
        /// Defaults the constructor applies; DefaultLabelKey is the resource key that LabelStyle
        /// looks up.
        /// </summary>
        private const double DefaultSpacing = 8;
        private const double DefaultHeaderSpacing = 8;
        private static LayoutOptions defaultLayoutOption = LayoutOptions.FillAndExpand;
        private const string DefaultLabelKey = "GroupedItemHeaderTextStyle";
        private const StackOrientation DefaultOrientation = StackOrientation.Vertical;

        private bool overrideStyle;
        private bool isVisible;
        private bool isEnabled;
        private Thickness margin;
        private Thickness padding;
        private StackOrientation orientation;
        private LayoutOptions horizontalOptions;
        private LayoutOptions verticalOptions;
        private double spacing;
        private bool labelIsVisible;
        private string labelKey;
        private string groupTitle;
        private double headerSpacing;
        private ObservableCollection<ListItemViewModel> listItems;

        public bool OverrideStyle
        {
            get { return overrideStyle; }
            set { SetProperty(ref overrideStyle, value); }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set { SetProperty(ref isVisible, value); }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { SetProperty(ref isEnabled, value); }
        }

        public Thickness Margin
        {
            get { return margin; }
            set { SetProperty(ref margin, value); }
        }

        public Thickness Padding
        {
            get { return padding; }
            set { SetProperty(ref padding, value); }
        }

        public StackOrientation Orientation
        {
            get { return orientation; }
            set { SetProperty(ref orientation, value); }
        }

        public LayoutOptions HorizontalOptions
        {
            get { return horizontalOptions; }
            set { SetProperty(ref horizontalOptions, value); }
        }

        public LayoutOptions VerticalOptions
        {
            get { return verticalOptions; }
            set { SetProperty(ref verticalOptions, value); }
        }

        public double Spacing
        {
            get { return spacing; }
            set { SetProperty(ref spacing, value); }
        }

        public bool LabelIsVisible
        {
            get { return labelIsVisible; }
            set { SetProperty(ref labelIsVisible, value); }
        }

        public string LabelKey
        {
            get => labelKey;
            set
            {
                SetProperty(ref labelKey, value);
                // LabelStyle is computed from LabelKey rather than stored, so bindings must be
                // told to read it again whenever the key changes.
                RaisePropertyChanged(nameof(LabelStyle));
            }
        }

        public Style LabelStyle
        {
            get
            {
                // Null is returned when the key is empty, is not in the application resources,
                // maps to something other than a Style, or OverrideStyle is true. Reading this
                // property also sets Margin and Padding, each of which raises its own change
                // notification.
                if (!string.IsNullOrEmpty(LabelKey) && Application.Current.Resources.TryGetValue(LabelKey, out object style) && style is Style labelStyle && !OverrideStyle)
                {
                    var baseStyle = labelStyle as Style;

                    IList<Setter> setterList = baseStyle.Setters;

                    // Walks from the style up through its BasedOn chain until that is null. The
                    // derived style's setters are applied first, and a base's Margin or Padding is
                    // used only when no more derived style has set it.
                    bool marginFound = false, paddingFound = false;
                    while (baseStyle != null)
                    {
                        // Only setters for Margin and Padding are looked at; every other setter in
                        // the chain is ignored.
                        foreach (var setter in setterList.Where(s => s.Property.PropertyName == nameof(Margin) || s.Property.PropertyName == nameof(Padding)))
                        {
                            switch (setter.Property.PropertyName)
                            {
                                case nameof(Margin):
                                    if (!marginFound)
                                        Margin = (Thickness)setter.Value;
                                    marginFound = true;
                                    break;
                                case nameof(Padding):
                                    if (!paddingFound)
                                        Padding = (Thickness)setter.Value;
                                    paddingFound = true;
                                    break;
                                default:
                                    break;
                            }
                        }
                        baseStyle = baseStyle?.BasedOn;
                        setterList = baseStyle?.Setters;
                    }

                    // The style returned is the one found under LabelKey itself, not the last base
                    // reached by the loop.
                    baseStyle = style as Style;

                    return baseStyle;
                }

                return null;
            }
        }

        public string GroupTitle
        {
            get { return groupTitle; }
            set { SetProperty(ref groupTitle, value); }
        }

        public double HeaderSpacing
        {
            get { return headerSpacing; }
            set { SetProperty(ref headerSpacing, value); }
        }

        public ObservableCollection<ListItemViewModel> ListItems
        {
            get { return listItems; }
            set { SetProperty(ref listItems, value); }
        }

        /// <summary>
        /// listItems may be null; the group then stays hidden and no handlers are attached.
        /// groupTitle decides whether the header label shows.
        /// </summary>
        public GroupedItemViewModel(ObservableCollection<ListItemViewModel> listItems, string groupTitle = null)
        {
            GroupTitle = groupTitle;

            ListItems = listItems;
            if (ListItems != null)
                this.ListItems.CollectionChanged += VisibilityCheck;

            Margin = new Thickness(0);
            Padding = new Thickness(0);
            Spacing = DefaultSpacing;
            Orientation = DefaultOrientation;
            HorizontalOptions = defaultLayoutOption;
            VerticalOptions = defaultLayoutOption;
            HeaderSpacing = DefaultHeaderSpacing;
            LabelKey = DefaultLabelKey;
            IsEnabled = true;
            if (string.IsNullOrEmpty(groupTitle))
                LabelIsVisible = false;
            else
                LabelIsVisible = true;
            // A non-null but empty list leaves IsVisible at its default of false; only a list with
            // at least one item makes the group visible.
            if (ListItems != null)
            {
                if (ListItems.Any())
                {
                    IsVisible = true;
                }
            }
            else
            {
                IsVisible = false;
            }
            // Items already in the list are subscribed here; items added later are subscribed when
            // VisibilityCheck runs.
            SetUpdateMethod();
        }

        /// <summary>
        /// The sender is the watched collection. When it has items, SetUpdateMethod runs again so
        /// that newly added items get the handler too. When it is empty, for example after Clear,
        /// the group is hidden.
        /// </summary>
        private void VisibilityCheck(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender is ObservableCollection<ListItemViewModel> list && list.Count > 0)
            {
                IsVisible = true;
                SetUpdateMethod();
            }
            else
                IsVisible = false;
        }

        private void SetUpdateMethod()
        {
            if (ListItems == null)
                return;

            foreach (var item in ListItems)
            {
                // Removing the handler before adding it keeps each item to a single subscription,
                // so repeated calls never make UpdateList run more than once per change.
                item.PropertyChanged -= UpdateList;
                item.PropertyChanged += UpdateList;
            }
        }

        private void UpdateList(object sender, PropertyChangedEventArgs e)
        {
            // Only an item property named IsVisible triggers the refresh; other property changes
            // are ignored.
            if (e.PropertyName == nameof(IsVisible))
            {
                // The items are copied first because Clear empties ListItems. Re-adding them in
                // their original order makes bound list views redraw. Clear raises a change on an
                // empty list, so VisibilityCheck sets IsVisible to false, and the first re-add
                // sets it back to true.
                var list = new ObservableCollection<ListItemViewModel>();
                foreach (var item in ListItems)
                {
                    list.Add(item);
                }
                ListItems.Clear();
                list.ForEach(ListItems.Add);
            }
        }
    }
}
