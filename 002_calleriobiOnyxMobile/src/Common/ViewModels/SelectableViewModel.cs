using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;

namespace callerio.biOnyx.Mobile.Common.ViewModels
{
    /// <summary>
    /// A list entry the user can select.
    /// </summary>
    public class SelectableViewModel : BindableBase
    {
        private bool isSelected;
        private ICommand selectedCommand;

        public bool IsSelected
        {
            get => this.isSelected;
            set => this.SetProperty(ref this.isSelected, value);
        }

        /// <summary>
        /// Toggles the selection when the entry is tapped.
        /// </summary>
        public ICommand SelectedCommand => this.selectedCommand ??= new DelegateCommand(() => this.IsSelected = !this.IsSelected);
    }
}
