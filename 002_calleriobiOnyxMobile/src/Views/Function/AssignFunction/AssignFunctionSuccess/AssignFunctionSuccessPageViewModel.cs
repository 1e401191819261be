/*
 * Ends the assign-function wizard from its success screen: the confirm command asks the injected
 * wizard for its finishing navigation target and navigates there through the base page's
 * navigation service.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Views.Function.AssignFunction.Wizard;
using Microsoft.Extensions.Logging;


namespace callerio.biOnyx.Mobile.Views.Function.AssignFunction.AssignFunctionSuccess
{
    /// <summary>
    /// Handles the success view, if an action or multiple actions were successfully assigned to a finger.
    /// </summary>
    public class AssignFunctionSuccessPageViewModel : PageViewModel
    {
        private readonly IAssignFunctionWizard assignFunctionWizard;

        public AssignFunctionSuccessPageViewModel(IAssignFunctionWizard assignFunctionWizard, IBaseServices baseServices, ILogger<AssignFunctionSuccessPageViewModel> logger) : base(baseServices)
        {
            // The wizard is required because confirming depends on it, so a null one fails at
            // construction rather than when the user confirms.
            this.assignFunctionWizard = assignFunctionWizard ?? throw new ArgumentNullException(nameof(assignFunctionWizard));

            ConfirmCommand = this.CreateCommand(ConfirmAsync);
        }

        public ICommand ConfirmCommand { get; }

        private async Task ConfirmAsync()
        {
            // The wizard chooses where to go; this page only performs the navigation.
            await NavigationService.NavigateAsync(assignFunctionWizard.FinishFunctionAssignment()).ConfigureAwait(true);
        }
    }
}
