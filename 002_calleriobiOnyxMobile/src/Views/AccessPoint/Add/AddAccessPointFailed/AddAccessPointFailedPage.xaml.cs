/*
 * Pairs the page shown when adding an access point fails with its view model, which offers two
 * commands. Both log the wizard's current access point name and call the add-access-point wizard's
 * CancelAddAccessPoint, passing true to retry or false to give up. Each then navigates to whatever
 * navigation result the wizard returns. The view model keeps no state of its own beyond the wizard
 * and logger it is given.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;

using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Views.AccessPoint.Add.Wizard;

using Microsoft.Extensions.Logging;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Add.AddAccessPointFailed
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddAccessPointFailedPage : TitlebarPage
    {
        public AddAccessPointFailedPage()
        {
            InitializeComponent();
        }
    }

    public class AddAccessPointFailedPageViewModel : PageViewModel
    {
        public ICommand RetryCommand { get; }

        public ICommand CancelCommand { get; }

        private readonly IAddAccessPointWizard addAccessPointWizard;
        private readonly ILogger<AddAccessPointFailedPageViewModel> logger;

        public AddAccessPointFailedPageViewModel(IAddAccessPointWizard addAccessPointWizard,
                                                 IBaseServices baseServices,
                                                 ILogger<AddAccessPointFailedPageViewModel> logger)
            : base(baseServices)
        {
            this.addAccessPointWizard = addAccessPointWizard ?? throw new ArgumentNullException(nameof(addAccessPointWizard));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Both commands are built from the async handlers below through CreateCommand.
            RetryCommand = this.CreateCommand(RetryAsync);
            CancelCommand = this.CreateCommand(CancelAsync);
        }

        private async Task RetryAsync()
        {
            // Name is read through the wizard's AccessPointData, so that data must be set before
            // the command runs, or the read throws.
            logger.LogDebug("RetryAsync: Failed to create new AccessPoint with Name {0}, trying again", addAccessPointWizard.AccessPointData.Name);

            // The flag is the only difference from CancelAsync, which passes false, and the
            // wizard's returned result decides where navigation goes.
            WizardNavigationResult navigationResult = addAccessPointWizard.CancelAddAccessPoint(true);
            // ConfigureAwait(true) resumes on the captured context after navigation completes.
            await NavigationService.NavigateAsync(navigationResult).ConfigureAwait(true);
        }

        private async Task CancelAsync()
        {
            logger.LogDebug("RetryAsync: Failed to create new AccessPoint with Name {0}, cancelling", addAccessPointWizard.AccessPointData.Name);

            WizardNavigationResult navigationResult = addAccessPointWizard.CancelAddAccessPoint(false);
            await NavigationService.NavigateAsync(navigationResult).ConfigureAwait(true);
        }
    }
}
