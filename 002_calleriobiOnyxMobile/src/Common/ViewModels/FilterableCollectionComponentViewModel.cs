/*
 * Filtering runs only when FilterCommand executes, not when FilterText changes. Each run replaces
 * FilteredCollection as a whole, starting from the item list copied at construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;

namespace callerio.biOnyx.Mobile.Common.ViewModels
{
    /// <summary>
    /// A list with a search text: FilteredCollection first holds all items; FilterCommand keeps
    /// those the filter accepts for the current FilterText and then calls the changed action.
    /// </summary>
    public class FilterableCollectionComponentViewModel<T> : BindableBase
    {
        private readonly IReadOnlyList<T> items;
        private readonly Func<T, string, bool> filter;
        private readonly Action changed;
        /// <summary>
        /// Starts empty rather than null, so the filter gets "" until the user types.
        /// </summary>
        private string filterText = string.Empty;
        private ObservableCollection<T> filteredCollection;

        public FilterableCollectionComponentViewModel(IEnumerable<T> items, Func<T, string, bool> filter, Action changed = null)
        {
            // ToList copies the items once, so later changes to the source sequence are not seen;
            // a null sequence throws.
            this.items = items?.ToList() ?? throw new ArgumentNullException(nameof(items));
            this.filter = filter ?? throw new ArgumentNullException(nameof(filter));
            this.changed = changed;
            FilterCommand = new DelegateCommand(Filter);
            filteredCollection = new ObservableCollection<T>(this.items);
        }

        public ICommand FilterCommand { get; set; }

        public string FilterText
        {
            get => filterText;
            // Setting the text does not re-filter; bind the search box's command to FilterCommand.
            set => SetProperty(ref filterText, value);
        }

        /// <summary>All items, whatever the filter shows.</summary>
        public IReadOnlyList<T> Collection => items;

        public ObservableCollection<T> FilteredCollection
        {
            get => filteredCollection;
            private set => SetProperty(ref filteredCollection, value);
        }

        private void Filter()
        {
            // A new collection raises a property change, not collection changes. Example: "Door"
            // and "Gate", a contains-filter and "Do" give ["Door"].
            FilteredCollection = new ObservableCollection<T>(items.Where(item => filter(item, FilterText)));
            // Runs after the new collection is set, so the action sees the filtered result.
            changed?.Invoke();
        }
    }
}
