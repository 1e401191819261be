/*
 * Page view model whose only action is a cancel command. It logs the cancel, asks the injected
 * function-assignment wizard for a navigation result, and hands that result to the base class's
 * navigation service. Both dependencies are required at construction, and a null one throws
 * ArgumentNullException.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Views.Function.AssignFunction.Wizard;

using Microsoft.Extensions.Logging;

using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.Function.AssignFunction.AssignFunctionEmpty
{
    public class AssignFunctionEmptyPageViewModel : PageViewModel
    {
        private readonly IAssignFunctionWizard assignFunctionWizard;
        private readonly ILogger<AssignFunctionEmptyPageViewModel> logger;

        public ICommand CancelCommand { get; }

        public AssignFunctionEmptyPageViewModel(
            IAssignFunctionWizard assignFunctionWizard,
            IBaseServices baseServices,
            ILogger<AssignFunctionEmptyPageViewModel> logger)
            : base(baseServices)
        {
            this.assignFunctionWizard = assignFunctionWizard ?? throw new ArgumentNullException(nameof(assignFunctionWizard));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // The command is created once here, so bindings to the get-only CancelCommand see a
            // single instance wired to CancelAsync.
            CancelCommand = this.CreateCommand(CancelAsync);
        }

        private async Task CancelAsync()
        {
            logger.LogDebug($"{nameof(CancelAsync)}: Canceling Function Assignment, no Functions configured");

            // The wizard decides where to go; this method only forwards the result it returns for
            // the false argument.
            var navigationResult = this.assignFunctionWizard.CancelFunctionAssignment(false);
            await NavigationService.NavigateAsync(navigationResult).ConfigureAwait(true);
        }

    }
}
