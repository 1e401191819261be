using Prism.Mvvm;

namespace callerio.biOnyx.Mobile.Common.ViewModels
{
    /// <summary>
    /// A list entry the user can select.
    /// </summary>
    public class SelectableViewModel : BindableBase
    {
        private bool isSelected;

        public bool IsSelected
        {
            get => this.isSelected;
            set => this.SetProperty(ref this.isSelected, value);
        }
    }
}
