/*
 * Keeps the id of the user this page was opened for and passes it on in both directions: adding a
 * smartphone goes to the rights page with an existing-user flag, and going back returns to the
 * user detail page with the same id.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Validation;
using Prism.Common;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Manage
{
    public class AddSmartphonePageViewModel : PageViewModel
    {
        public Guid UserId { get; set; }

        public ICommand BackCommand { get; }

        public ICommand AddSmartphoneCommand { get; set; }

        public AddSmartphonePageViewModel(IBaseServices baseServices) : base(baseServices)
        {
            // Both commands are built once here and wrap the async handlers below.
            BackCommand = this.CreateCommand(BackAsync);
            AddSmartphoneCommand = this.CreateCommand(OnAddSmartphoneCommandAsync);

        }

        private async Task OnAddSmartphoneCommandAsync()
        {
            var parameters = new NavigationParameters();
            // The id is sent along with the flag so the rights page gets the user this page was
            // opened for.
            parameters.Add("ExistingUser", true);
            parameters.Add("SelectedUserId", UserId);

            await NavigationService.NavigateAsync("SetRightsPage", parameters).ConfigureAwait(true);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Only a Guid stored under "SelectedUserId" replaces UserId; null parameters or a
            // missing key keep the earlier value.
            if (parameters != null && parameters.TryGetValue("SelectedUserId", out Guid userId))
            {
                UserId = userId;
            }
        }


        public async Task BackAsync()
        {
            // Back goes to the detail page by name and sends the id again, so that page gets the
            // same user.
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("SelectedUserId", UserId);
            await NavigationService.NavigateAsync("UserDetailPage", 
                parameters).ConfigureAwait(true);
        }
    }
}
