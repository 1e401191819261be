using System;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Navigation;

namespace callerio.biOnyx.Mobile.Common.Errors
{
    /// <summary>
    /// The error handling the screens share.
    /// </summary>
    public static class ExceptionHelper
    {
        /// <summary>
        /// Throws for a required navigation parameter that is missing.
        /// </summary>
        public static void ThrowNewArgumentNullException(string parameterName, string missingKey)
        {
            throw new ArgumentNullException(parameterName, $"The navigation parameter [{missingKey}] is missing.");
        }

        /// <summary>
        /// Runs the action and returns its result. A forbidden response sends the user to the
        /// logged-out page without a dialog; any other exception shows the data access error.
        /// Both return the default value.
        /// </summary>
        public static async Task<T> HandleForbiddenAndShowDataAccessErrorOnExceptionAsync<T>(
            Func<Task<T>> action,
            INavigationServiceExt navigationService,
            IUserInteractionService userInteractionService)
        {
            try
            {
                return await action().ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                await navigationService.NavigateAsync("UserLoggedOutPage", null).ConfigureAwait(true);
            }
            catch (Exception exception)
            {
                await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, exception).ConfigureAwait(true);
            }

            return default;
        }

        /// <summary>
        /// As above for an action without a result: returns true when it finished and null when
        /// an exception was handled.
        /// </summary>
        public static Task<bool?> HandleForbiddenAndShowDataAccessErrorOnExceptionAsync(
            Func<Task> action,
            INavigationServiceExt navigationService,
            IUserInteractionService userInteractionService)
        {
            return HandleForbiddenAndShowDataAccessErrorOnExceptionAsync<bool?>(
                async () =>
                {
                    await action().ConfigureAwait(true);
                    return true;
                },
                navigationService,
                userInteractionService);
        }
    }
}
