using System;
using Prism.Mvvm;

namespace callerio.biOnyx.Mobile.Common.ViewModels
{
    /// <summary>
    /// Holds the item selected in a list and tells when the selection changes.
    /// </summary>
    public class SelectedItemComponentViewModel<T> : BindableBase
    {
        private T selectedItem;

        public event EventHandler<T> SelectedItemChanged;

        public T SelectedItem
        {
            get => selectedItem;
            set
            {
                if (SetProperty(ref selectedItem, value))
                {
                    SelectedItemChanged?.Invoke(this, value);
                }
            }
        }
    }
}
