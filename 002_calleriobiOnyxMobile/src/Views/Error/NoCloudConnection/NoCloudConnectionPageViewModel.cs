/*
 * Page view model that adds nothing to its base except reporting false for
 * HasNoInternetButRequired and passing the shared services straight through.
 */
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;

namespace callerio.biOnyx.Mobile.Views.Error.NoCloudConnection
{
    public class NoCloudConnectionPageViewModel : PageViewModel
    {
        public override bool HasNoInternetButRequired => false;

        public NoCloudConnectionPageViewModel(IBaseServices baseServices)
            : base(baseServices)
        {
        }
    }
}
