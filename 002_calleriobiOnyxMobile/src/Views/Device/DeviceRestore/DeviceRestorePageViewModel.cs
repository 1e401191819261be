/*
 * Backs a page with two actions: one navigates to the dashboard page by an absolute route, the
 * other opens a fixed external web page in the device browser. Browser failures are logged and not
 * rethrown.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using Microsoft.Extensions.Logging;
using Xamarin.Essentials.Interfaces;

namespace callerio.biOnyx.Mobile.Views.Device.DeviceRestore
{
    public class DeviceRestorePageViewModel : PageViewModel
    {
        private readonly IBrowser browser;

        private readonly ILogger<DeviceRestorePageViewModel> logger;

        public DeviceRestorePageViewModel(IBrowser browser, ILogger<DeviceRestorePageViewModel> logger,
            Common.PageViewModels.Services.IBaseServices baseServices)
            : base(baseServices)
        {
            // Both dependencies are required, so a null one fails construction at once rather than
            // at the first command.
            this.browser = browser ?? throw new ArgumentNullException(nameof(browser));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Each read of this property calls CreateCommand again; the command is not cached here.
        /// </summary>
        public ICommand NextCommand => this.CreateCommand(this.OnNextAsync);

        private async Task OnNextAsync()
        {
            // ConfigureAwait(true) resumes on the captured context, so any code added after the
            // await keeps the caller's thread.
            await this.NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
        }

        public ICommand FurtherInformationCommand => this.CreateCommand(this.OnFurtherInformationAsync);

        private async Task OnFurtherInformationAsync()
        {
            try
            {
                var uri = new Uri("https://www.doorsystems.example/dline-faq/");

                await this.browser.OpenAsync(uri).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // Any exception from building the URI or opening the browser is logged and
                // swallowed, so the command completes without surfacing an error.
                this.logger.LogError(ex, "ShowFAQError: Error can not open browser");
            }
        }
    }
}
