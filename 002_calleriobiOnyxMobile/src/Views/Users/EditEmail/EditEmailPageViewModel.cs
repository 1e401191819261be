/*
 * View model for a page where the signed-in user changes their email address. It receives the
 * user's details as a navigation parameter and shows the current address as a placeholder. Save is
 * enabled only while the typed address passes validation. On save it checks whether the address is
 * already taken, asks the service to change it, then goes back and hands the same details to the
 * previous page. A forbidden response sends the user to the logged-out page instead.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Validation;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Helper;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.Users.EditEmail
{
    public class EditEmailPageViewModel : PageViewModel
    {
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<EditEmailPageViewModel> logger;

        private IUserServiceClient UserClient => userClientProvider.ServiceClient;

        /// <summary>
        /// Set from the navigation parameter and passed back unchanged on every back navigation;
        /// the new email is not written into it.
        /// </summary>
        private UserDetailsDTO UserDetails { get; set; }

        private string email;
        private string emailPlaceholder;

        public string Email
        {
            get => email;
            set => SetProperty(ref email, value);
        }

        public string EmailPlaceholder
        {
            get => emailPlaceholder;
            set => SetProperty(ref emailPlaceholder, value);
        }
        public ICommand SaveCommand { get; }
        public ICommand BackCommand { get; }

        protected override Color StatusBarColor => (Color)ResourceLocalizer.GetResourceByName("StatusBarLightColor");

        public EditEmailPageViewModel(IServiceClientProvider<IUserServiceClient> userClientProvider,
            IUserInteractionService userInteractionService, IBaseServices baseServices, ILogger<EditEmailPageViewModel> logger) :
            base(baseServices)
        {
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // ObservesProperty re-runs CanSave whenever Email raises a change, so the save button
            // toggles as the user types.
            SaveCommand = this.CreateCommand(SaveAsync, CanSave).ObservesProperty(() => Email);
            BackCommand = this.CreateCommand(OnNavigatingBackAsync);

        }
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // A missing or mismatched "UserDetails" parameter throws inside this block and is only
            // logged, leaving the placeholder unset.
            try
            {
                UserDetails = (UserDetailsDTO)parameters["UserDetails"];
                EmailPlaceholder = UserDetails.User.Email;
            }
            catch (Exception ex)
            {
                logger.LogError(new EventId(20, "EditEmailPage"), ex, "Failed to get UserDetails");
            }
        }
        private async Task SaveAsync()
        {
            // Every exit path below calls DeactivateBusyDelayed(0) before showing a dialog or
            // navigating, so the busy state is cleared on every outcome.
            ActivateBusyDelayed(1000);

            try
            {
                // Availability is checked first; if the address is taken, an error is shown and no
                // change request is sent.
                if (await UserClient.UserEmailExistsAsync(Email).ConfigureAwait(true))
                {
                    DeactivateBusyDelayed(0);
                    await userInteractionService.DisplayErrorAsync(Translations.Error, Translations.EmailTaken).ConfigureAwait(true);
                    return;
                }

                // Sends the two-letter code of the current UI culture, e.g. "de" for de-DE, along
                // with the new address.
                await UserClient.ChangeEmailAsync(Email, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).ConfigureAwait(true);

                logger.LogInformation(TrackableEvent.EmailChanged.ToString(), "EditEmailPage", "Page");

                DeactivateBusyDelayed(0);

                // Reuses the back command's logic so the previous page gets UserDetails back.
                await OnNavigatingBackAsync().ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed(0);
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                DeactivateBusyDelayed(0);

                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        private bool CanSave()
        {
            // The null check comes first so the validator never receives null.
            return Email != null && EmailAddressValidator.IsValid(Email);
        }
        private async Task OnNavigatingBackAsync()
        {
            NavigationParameters param = new NavigationParameters();
            // nameof(UserDetails) yields "UserDetails", the same key OnNavigatedTo reads.
            param.Add(nameof(UserDetails), UserDetails);

            await NavigationService.GoBackAsync(param).ConfigureAwait(true);
        }
    }
}
