/*
 * Backs the success page of the add-access-point wizard. Its Done command logs the new access
 * point's name and asks the injected wizard to finish using that access point's Id. It then
 * navigates to whatever target the wizard returns.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Views.AccessPoint.Add.Wizard;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Add.AddAccessPointSuccess
{
    public class AddAccessPointSuccessPageViewModel : PageViewModel
    {
        private readonly IAddAccessPointWizard addAccessPointWizard;
        private readonly ILogger<AddAccessPointSuccessPageViewModel> logger;

        public ICommand DoneCommand {get;}

        public AddAccessPointSuccessPageViewModel(
            IAddAccessPointWizard addAccessPointWizard,
            IBaseServices baseServices,
            ILogger<AddAccessPointSuccessPageViewModel> logger) : base(baseServices)
        {
            // Both dependencies are required, so a null one fails construction at once rather than
            // on the first Done tap.
            this.addAccessPointWizard = addAccessPointWizard ?? throw new ArgumentNullException(nameof(addAccessPointWizard));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            DoneCommand = this.CreateCommand(DoneAsync);
        }

        private async Task DoneAsync()
        {
            logger.LogDebug("DoneAsync: Creation of new AccessPoint with Name {0} was successful", addAccessPointWizard.AccessPointData.Name);
            // The wizard's return value becomes the navigation target, so the wizard decides where
            // Done leads, not this page.
            var result = addAccessPointWizard.FinishAddAccessPoint(addAccessPointWizard.AccessPointData.Id);
            // ConfigureAwait(true) resumes on the captured synchronization context after
            // navigation.
            await NavigationService.NavigateAsync(result).ConfigureAwait(true);
        }
    }
}
