/*
 * View model for a page shown to a user who is not logged in. Prism calls Initialize with
 * navigation parameters that supply the title, the message and a mode flag, and the page fails at
 * once if any bound text is empty. Every command navigates back: sign-up passes DoSignUp, login
 * passes DoLogin, and exit passes nothing, so the previous page decides what happens next.
 */
using System;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Localization;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Views.UserWelcome
{
    public class NotLoggedInPageViewModel : PageViewModel, IInitialize
    {
        private readonly ILogger<NotLoggedInPageViewModel> logger;
        
        /// <summary>
        /// When true, the sign-up button acts as a cancel button, and OnSignUpAsync reports
        /// DoSignUp as false.
        /// </summary>
        private bool CancelInsteadOfSignUp;
        
        private string message;
        
        public string Message
        {
            get => message;
            set => SetProperty(ref message, value);
        }
        
        private string title;
        
        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        private string signUpButtonText;
        
        public string SignUpButtonText
        {
            get => signUpButtonText;
            set => SetProperty(ref signUpButtonText, value);
        }

        public NotLoggedInPageViewModel(IBaseServices baseServices, ILogger<NotLoggedInPageViewModel> logger) : base(baseServices)
        {
            this.logger = logger;
        }

        public void Initialize(INavigationParameters parameters)
        {
            // A missing key leaves the string local null, which CheckBindingsValidity then
            // rejects, while a missing flag stays false and keeps sign-up mode.
            parameters.TryGetValue("NotLoggedInTitle", out string title);
            parameters.TryGetValue("NotLoggedInMessage", out string message);
            parameters.TryGetValue("CancelInsteadOfSignUp", out bool cancelInsteadOfSignUp);
            
            Title = title;
            Message = message;
            SignUpButtonText = Translations.SignUp;
            CancelInsteadOfSignUp = cancelInsteadOfSignUp;

            if (CancelInsteadOfSignUp)
            {
                SignUpButtonText = Translations.Cancel;
            }

            // Must run after all three assignments, because it checks the final property values.
            CheckBindingsValidity();
        }

        private void CheckBindingsValidity()
        {
            if (string.IsNullOrEmpty(Title) || string.IsNullOrEmpty(Message) || string.IsNullOrEmpty(SignUpButtonText))
            {
                Exception exception = new InvalidOperationException("Title or Message or SignUpButtonText is null or empty");
                logger.LogError(exception, "Null is invalid for a binding in this page.");
                
                // The error is logged before the throw, so it is recorded even if the caller
                // swallows the exception.
                throw exception;
            }
        }
        
        public ICommand SignUpCommand => this.CreateCommand(OnSignUpAsync);

        private async Task OnSignUpAsync()
        {
            // The flag is negated, so with CancelInsteadOfSignUp true the previous page receives
            // DoSignUp false and reads the press as a cancel.
            NavigationParameters navigationParameters = new NavigationParameters { { "DoSignUp", !CancelInsteadOfSignUp } };
            
            await GoBackWithParametersAsync(navigationParameters).ConfigureAwait(true);
        }

        public ICommand LoginCommand => this.CreateCommand(OnLoginAsync);

        private async Task OnLoginAsync()
        {
            NavigationParameters navigationParameters = new NavigationParameters { { "DoLogin", true } };
            
            await GoBackWithParametersAsync(navigationParameters).ConfigureAwait(true);
        }
        
        public ICommand ExitCommand => this.CreateCommand(OnExitAsync);
        
        private async Task OnExitAsync()
        {
            // Goes back with no parameters, so the previous page finds neither DoSignUp nor
            // DoLogin.
            await NavigationService.GoBackAsync().ConfigureAwait(true);
        }

        private async Task GoBackWithParametersAsync(INavigationParameters navigationParameters)
        {
            await NavigationService.GoBackAsync(navigationParameters).ConfigureAwait(true);
        }
    }
}
