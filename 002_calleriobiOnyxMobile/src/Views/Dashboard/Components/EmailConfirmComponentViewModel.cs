/*
 * Exposes the signed-in user to an email-confirmation panel and lets it ask the user service to
 * resend the email-change confirmation message. Setting CurrentUser also notifies bindings that
 * ChangeEmailPending may have changed, because that flag is derived from the user's
 * PendingConfirmation value. The resend command runs OnResendEmailChangeEmailAsync, which logs the
 * action and then calls the service client that the provider holds at that moment.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Prism.Mvvm;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.Dashboard.Components
{
    public class EmailConfirmComponentViewModel : BindableBase, ICommandExecutionContext
    {
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly ILogger<EmailConfirmComponentViewModel> logger;
        private UserDTO currentUser;

        /// <summary>
        /// Read through the provider on each access instead of being kept in a field, so every call
        /// uses the provider's current client.
        /// </summary>
        private IUserServiceClient UserClient => userClientProvider.ServiceClient;

        public UserDTO CurrentUser
        {
            get => currentUser;
            set
            {
                SetProperty(ref currentUser, value);
                RaisePropertyChanged(nameof(ChangeEmailPending));
            }
        }

        /// <summary>
        /// True only when a user is set and PendingConfirmation converts to a nonzero integer; a
        /// null user gives false.
        /// </summary>
        public bool ChangeEmailPending => CurrentUser != null && (int)CurrentUser.PendingConfirmation != 0;

        public ICommand ResendEmailChangeEmailCommand { get; }

        public EmailConfirmComponentViewModel(
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            ILogger<EmailConfirmComponentViewModel> logger)
        {
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            ResendEmailChangeEmailCommand = this.CreateCommand(OnResendEmailChangeEmailAsync);
        }

        private async Task OnResendEmailChangeEmailAsync()
        {
            logger.LogInformation(TrackableEvent.UserConfirmCommand.ToString(), "Resending email change email");
            // Sends the two-letter code of the current UI culture, for example "de" under German,
            // and ConfigureAwait(true) resumes on the captured context after the call.
            await UserClient.ResendEmailChangeEmailAsync(
                CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                .ConfigureAwait(true);
        }
    }
}
