// Stands in for Xamarin.CommunityToolkit's ObservableRangeCollection.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    /// <summary>An observable collection that can be filled from a sequence.</summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection()
        {
        }

        public ObservableRangeCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }
    }
}
