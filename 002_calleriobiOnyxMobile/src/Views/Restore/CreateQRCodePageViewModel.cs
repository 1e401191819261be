/*
 * View model for a page that starts creating a recovery QR code. When the page is opened, it asks
 * the backup key service whether a recovery token already exists. It stores that answer in
 * tokenExists and sets the button text to match. The command reads the same flag: when a token
 * exists, the user must confirm replacing it before the app navigates to WriteDownBackupCodePage.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using Prism.Navigation;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.Restore
{
    public class CreateQRCodePageViewModel : PageViewModel
    {
        private readonly IBackupKeyHandlingService backupKeyHandlingService;
        private readonly IUserInteractionService userInteractionService;

        public string CreateText { get => createText; set => SetProperty(ref createText, value); }

        private string createText = string.Empty;

        /// <summary>
        /// Stays false until InitializeAsync finishes, so if the command runs before the check
        /// returns, it skips the confirmation dialog.
        /// </summary>
        private bool tokenExists;

        public CreateQRCodePageViewModel(IBaseServices baseServices, IBackupKeyHandlingService backupKeyHandlingService,
            IUserInteractionService userInteractionService) : base(baseServices)
        {
            this.backupKeyHandlingService = backupKeyHandlingService ?? throw new ArgumentException(null, nameof(backupKeyHandlingService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            await HandleOnNavigatedToAsync(parameters).ConfigureAwait(true);
        }

        private async Task HandleOnNavigatedToAsync(INavigationParameters parameters)
        {
            await InitializeAsync().ConfigureAwait(true);
        }

        private async Task InitializeAsync()
        {
            // ConfigureAwait(true) resumes on the captured context, so CreateText changes notify
            // bindings from the UI context.
            tokenExists = await backupKeyHandlingService.RecoveryTokenExistsAsync(CancellationToken.None).ConfigureAwait(true);

            if (tokenExists) { CreateText = Translations.CreateNewAndShow; }
            else
            {
                CreateText = Translations.CreateAndShow;
            }
        }

        public ICommand CreatQRCodeCommand => this.CreateCommand(OnCreatQRCodeCommandAsync);

        private async Task OnCreatQRCodeCommandAsync()
        {
            // should create a new token if a token already exisits
            var createNewToken = true;
            // With no existing token, creation goes ahead unasked; otherwise the dialog's boolean
            // result decides.
            if (tokenExists)
            {
                createNewToken = await userInteractionService.DisplayDialogAsync(Translations.CreateNewQRCodeConfirmationTitle,
                    Translations.CreateNewQRCodeConfirmationText, Translations.CreateNew, Translations.Cancel).ConfigureAwait(true);
            }

            if (createNewToken)
            {
                // ConfigureAwait(false) is harmless here because nothing runs after the
                // navigation.
                await NavigationService.NavigateAsync(nameof(WriteDownBackupCodePage)).ConfigureAwait(false);
            }
        }
    }
}
