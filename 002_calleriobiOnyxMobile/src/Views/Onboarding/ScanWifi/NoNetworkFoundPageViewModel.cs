/*
 * Page view model with two commands: one returns to the previous page, the other navigates to
 * AvailableNetworksPage by a relative path.
 */
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ScanWifi;

public class NoNetworkFoundPageViewModel : PageViewModel
{
    public ICommand RetryCommand { get; }
    public ICommand ChooseDifferentCommand { get; set; }

    public NoNetworkFoundPageViewModel(IBaseServices baseServices,
                                       ILogger<NoNetworkFoundPageViewModel> logger)
        : base(baseServices)
    {
        // ConfigureAwait(true) resumes on the captured context, which keeps any follow-up work on
        // the UI thread.
        RetryCommand = this.CreateCommand(async () => await NavigationService.GoBackAsync().ConfigureAwait(true));
        // The "../../" prefix makes this path relative to the current navigation stack, so the
        // result depends on the pages below this one.
        ChooseDifferentCommand = this.CreateCommand(async () => await NavigationService.NavigateAsync("../../AvailableNetworksPage").ConfigureAwait(true));
    }
}
