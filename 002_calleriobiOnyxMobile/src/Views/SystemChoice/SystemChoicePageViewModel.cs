/*
 * Navigating to the page reads the backup-wizard flag and then loads the user's systems, wrapping
 * each one in a card container whose view model reports its choice through SystemChosen. The
 * chosen system's id goes to the startup service, which returns the next page name. That name is
 * replaced by the QR transfer page only when the flag is set and the name is the backup-wizard
 * constant. Both the loading and the choosing raise IsBusy for as long as they run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.FormsServices.Startup;
using callerio.biOnyx.Mobile.Models;
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.SystemChoice
{
    /// <summary>
    /// Lists the systems of the current user. Choosing one makes it the current system and goes
    /// on to the page the startup service names for it; coming from the backup wizard, a system
    /// whose key is still missing goes on to the restore pages.
    /// </summary>
    public class SystemChoicePageViewModel : PageViewModel
    {
        private readonly IUserServiceClient userServiceClient;
        private readonly ApplicationStartupService applicationStartupService;
        /// <summary>
        /// Read again on every navigation to this page, so it always reflects the latest
        /// parameters; it is false when they do not carry the flag.
        /// </summary>
        private bool commingFromBackupWizard;

        public ObservableCollection<SystemCardContainer> Systems { get; } = new ObservableCollection<SystemCardContainer>();

        public SystemChoicePageViewModel(
            IBaseServices baseServices,
            IUserServiceClient userServiceClient,
            ApplicationStartupService applicationStartupService)
            : base(baseServices)
        {
            this.userServiceClient = userServiceClient ?? throw new ArgumentNullException(nameof(userServiceClient));
            this.applicationStartupService = applicationStartupService ?? throw new ArgumentNullException(nameof(applicationStartupService));
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // The flag must be set before loading, since the handlers attached in LoadSystemsAsync
            // read it when a card is chosen.
            parameters.TryGetValue(NavigationConstants.Onboarding.Parameters.CommingFromBackupWizardBool, out commingFromBackupWizard);
            await LoadSystemsAsync().ConfigureAwait(true);
        }

        private async Task LoadSystemsAsync()
        {
            IsBusy = true;
            try
            {
                IEnumerable<UserSystemDTO> userSystems = await userServiceClient.GetSystemsForCurrentUserAsync(true).ConfigureAwait(true);
                // The list is cleared only after the fetch has returned, so a repeated navigation
                // keeps the old cards on screen while loading and then replaces them rather than
                // appending to them.
                Systems.Clear();
                foreach (UserSystemDTO userSystem in userSystems)
                {
                    var userSystemViewModel = new UserSystemViewModel(userSystem);
                    // Each card's view model raises this event when it is chosen; the subscription
                    // is what connects a card tap to navigation.
                    userSystemViewModel.SystemChosen += OnSystemChosen;
                    Systems.Add(new SystemCardContainer(userSystemViewModel));
                }
            }
            finally
            {
                // Runs even when the fetch throws, so the busy state never sticks; the exception
                // still propagates to OnNavigatedTo.
                IsBusy = false;
            }
        }

        private async void OnSystemChosen(object sender, SystemChoiceEventArgs e)
        {
            IsBusy = true;
            try
            {
                string nextPage = await applicationStartupService.HandleChosenSystemAsync(e.SystemId).ConfigureAwait(true);
                // Both conditions are needed: outside the backup wizard, the constant from the
                // startup service is used as the navigation target unchanged.
                if (commingFromBackupWizard && nextPage == NavigationConstants.SystemChoiceForBackupWizardFlow)
                {
                    nextPage = "QrTransferPage";
                }
                await NavigationService.NavigateAsync(nextPage).ConfigureAwait(true);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
