using callerio.biOnyx.Mobile.FormsServices.GlobalApplication;
using Prism.Mvvm;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Common.PageViewModels
{
    /// <summary>
    /// Base of the view models of controls placed on pages: a busy state, and the application's
    /// navigation, since a control has no page of its own to navigate from.
    /// </summary>
    public class BaseControlViewModel : BindableBase
    {
        private bool isBusy;

        public bool IsBusy
        {
            get => this.isBusy;
            set => this.SetProperty(ref this.isBusy, value);
        }

        protected INavigationService NavigationService => new GlobalApplicationProvider().GetNavigationServiceFromApplication();
    }
}
