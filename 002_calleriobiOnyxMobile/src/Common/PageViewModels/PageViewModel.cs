using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Common.PageViewModels
{
    /// <summary>
    /// Base of the navigable screens: Prism tells it about navigation to and from its page, and
    /// the back key goes back one page unless the screen overrides it.
    /// </summary>
    public class PageViewModel : BasePageViewModel, INavigationAware, IBackNavigationAware
    {
        public PageViewModel(IBaseServices baseServices)
            : base(baseServices)
        {
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Hardware back key and the title bar's back button: go back one page.
        /// </summary>
        public virtual void OnBackButtonPressed()
        {
            _ = this.NavigationService.GoBackAsync();
        }
    }
}
