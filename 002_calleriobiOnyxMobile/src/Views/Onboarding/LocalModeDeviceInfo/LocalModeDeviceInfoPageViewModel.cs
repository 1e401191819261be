/*
 * Onboarding page model with two commands: back, which cancels any pending device scan before
 * leaving, and continue, which asks the wizard's device step where to go next and navigates there.
 */
namespace callerio.biOnyx.Mobile.Views.Onboarding.LocalModeDeviceInfo;

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using global::callerio.biOnyx.Mobile.Common.Commands;
using global::callerio.biOnyx.Mobile.Common.PageViewModels;
using global::callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using global::callerio.biOnyx.Mobile.Views.Onboarding.Wizard;

public class LocalModeDeviceInfoPageViewModel : PageViewModel
{
	private readonly IOnboardingWizard onboardingWizard;
	/// <summary>
	/// Null means there is no scan to cancel; going back cancels it and then clears it.
	/// </summary>
	private CancellationTokenSource? scanDeviceCancellationTokenSource;

	public ICommand GoBackCommand { get; }

	public ICommand ContinueCommand { get; }

	/// <summary>
	/// Initializes a new instance of the <see cref="LocalModeDeviceInfoPageViewModel"/> class.
	/// </summary>
	public LocalModeDeviceInfoPageViewModel(IOnboardingWizard onboardingWizard, IBaseServices baseServices, ILogger<LocalModeDeviceInfoPageViewModel> logger)
		: base(baseServices)
	{
		// A null wizard fails here at construction, not later when Continue is tapped.
		this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
		this.GoBackCommand = this.CreateCommand(this.OnGoBackAsync);
		this.ContinueCommand = this.CreateCommand(this.ContinueAsync);
	}

	private async Task OnGoBackAsync()
	{
		// The null-conditional makes this a no-op when no scan exists; clearing the field
		// afterwards stops a second back tap from cancelling the same source again.
		this.scanDeviceCancellationTokenSource?.Cancel();
		this.scanDeviceCancellationTokenSource = null;

		await this.NavigationService.GoBackAsync().ConfigureAwait(true);
	}

	private async Task ContinueAsync()
	{
		// The wizard chooses the destination, and this page only forwards the result;
		// ConfigureAwait(true) resumes on the captured context before navigating.
		var navigationResult = await this.onboardingWizard.Device.GoToChooseDeviceAsync().ConfigureAwait(true);
		await this.NavigationService.NavigateAsync(navigationResult).ConfigureAwait(true);
	}
}
