/*
 * Puts Prism's page dialog service and the advanced dialog service behind IUserInteractionService.
 * The error methods log an exception when one is given and then show an alert with a single
 * localized OK button; DisplayAndHandleConnectionErrorAsync also disconnects the device when the
 * app state says a Bluetooth connection is required. ShowConnectionErrorDialogAsync picks its
 * message from whether the platform reports internet access. Dialogs with several labelled buttons
 * or button-action pairs are forwarded to the advanced dialog service.
 */
using System;
using System.Collections.Generic;
using Prism.Services;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using Microsoft.Extensions.Logging;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Core.UserInteraction.UserDialog;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Core.Device;
using callerio.biOnyx.Mobile.Core.AppState;
using Device = Xamarin.Forms.Device;
using Xamarin.Essentials;

namespace callerio.biOnyx.Mobile.FormsServices.UserInteraction
{
    /// <inheritdoc cref="IUserInteractionService" />
    public class UserInteractionService : IUserInteractionService
    {
        private readonly IPageDialogService pageDialogService;
        /// <summary>
        /// Handles the dialogs with more than two buttons and returns the chosen label.
        /// </summary>
        private readonly IAdvancedDialogService advancedDialogService;
        private readonly IRuntimePlatform runtimePlatform;
        private readonly ILogger<UserInteractionService> logger;
        private readonly IAppStateService appStateService;

        public UserInteractionService(
            IPageDialogService pageDialogService,
            IAdvancedDialogService advancedDialogService,
            IRuntimePlatform runtimePlatform,
            IAppStateService appStateService,
            ILogger<UserInteractionService> logger)
        {
            this.pageDialogService = pageDialogService ?? throw new ArgumentNullException(nameof(pageDialogService));
            this.advancedDialogService = advancedDialogService ?? throw new ArgumentNullException(nameof(advancedDialogService));
            this.runtimePlatform = runtimePlatform ?? throw new ArgumentNullException(nameof(runtimePlatform));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <inheritdoc />
        public Task DisplayErrorAsync(string title, string message)
            => this.DisplayErrorAsync(title, message, null);

        /// <inheritdoc />
        public async Task DisplayAndHandleConnectionErrorAsync(Exception exception)
        {
            await this.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, exception).ConfigureAwait(true);

            // The disconnect runs only after the error alert's task has completed.
            if (this.appStateService.BluetoothConnectionRequired)
            {
                await this.appStateService.DisconnectDeviceIfConnectedAsync().ConfigureAwait(true);
            }
        }

        /// <inheritdoc />
        public async Task DisplayErrorAsync(string title, string message, Exception exception)
        {
            if (exception != null)
            {
                // The exception's message is used as the log message, with no format arguments.
                this.logger.LogError(exception, exception.Message, Array.Empty<object>());
            }

            await this.pageDialogService.DisplayAlertAsync(title, message, Translations.Ok).ConfigureAwait(true);
        }

        /// <inheritdoc />
        public Task<bool> DisplayDialogAsync(string title, string message, string acceptButton, string cancelButton)
            => this.pageDialogService.DisplayAlertAsync(title, message, acceptButton, cancelButton);

        /// <inheritdoc />
        public Task DisplayDialogAsync(string title, string message, string cancelButton)
            => this.pageDialogService.DisplayAlertAsync(title, message, cancelButton);

        /// <inheritdoc />
        public async Task<bool> DisplayDialogAsyncSwitchedAsync(string title, string message, string cancelButton, string acceptButton)
        {
            // The cancelButton label is passed in the accept slot and the result is negated, so
            // the caller gets true when the acceptButton label is tapped and false for the
            // cancelButton label, with the two buttons shown in swapped positions.
            bool val = await this.pageDialogService.DisplayAlertAsync(title, message, cancelButton, acceptButton).ConfigureAwait(true);
            return !val;
        }

        /// <inheritdoc />
        public Task<string> DisplayDialogAsync(string title, string message, string cancelButton, string destroyButton, params string[] otherButtons)
            => this.advancedDialogService.DisplayDialogAsync(title, message, cancelButton, destroyButton, otherButtons);

        /// <inheritdoc />
        public Task<string> DisplayDialogAsync(string title, string message, params KeyValuePair<string, Func<Task>>[] buttons)
            => this.advancedDialogService.DisplayDialogAsync(title, message, buttons);

        /// <inheritdoc />
        public async Task ShowConnectionErrorDialogAsync(Exception ex)
        {
            // With internet access the device itself is taken to be unreachable; without it the
            // generic data access error is shown. In both cases a non-null exception is logged.
            if (this.runtimePlatform.IsConnectedToInternet())
            {
                await DisplayErrorAsync(Translations.DeviceNotReachable,
                    Translations.MakeSureDeviceConnected, ex).ConfigureAwait(true);
            }
            else
            {
                await DisplayErrorAsync(Translations.DataAccessErrorTitle,
                    Translations.DataAccessErrorMessage, ex).ConfigureAwait(true);
            }
            
        }

    }
}
