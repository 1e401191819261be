/*
 * Backs the page shown after a function assignment fails, offering retry and cancel. Both commands
 * call the same wizard method, differ only in the boolean flag they pass, and then navigate to
 * whatever target the wizard returns.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Views.Function.AssignFunction.Wizard;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.Views.Function.AssignFunction.AssignFunctionFailed
{
	public class AssignFunctionFailedPageViewModel : PageViewModel
	{
		private readonly IAssignFunctionWizard assignFunctionWizard;

		public ICommand RetryCommand { get; }

		public ICommand CancelCommand { get; }

		public AssignFunctionFailedPageViewModel(IAssignFunctionWizard assignFunctionWizard, IBaseServices baseServices, ILogger<AssignFunctionFailedPageViewModel> logger)
			: base(baseServices)
		{
			// Rejecting a null wizard here means both command handlers can use it without further
			// checks.
			this.assignFunctionWizard = assignFunctionWizard ?? throw new ArgumentNullException(nameof(assignFunctionWizard));

			RetryCommand = this.CreateCommand(OnRetryAsync);
			CancelCommand = this.CreateCommand(OnCancelAsync);
		}

		private async Task OnRetryAsync()
		{
			// Passing true is what separates retry from cancel; the wizard chooses the
			// destination, not this page.
			var navigationResult = assignFunctionWizard.CancelFunctionAssignment(true);

			await NavigationService.NavigateAsync(navigationResult).ConfigureAwait(true);
		}

		private async Task OnCancelAsync()
		{
			var navigationResult = assignFunctionWizard.CancelFunctionAssignment(false);

			await NavigationService.NavigateAsync(navigationResult).ConfigureAwait(true);
		}
	}
}
