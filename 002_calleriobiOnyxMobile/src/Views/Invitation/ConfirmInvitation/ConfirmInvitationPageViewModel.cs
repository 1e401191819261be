/*
 * Runs the page where a user accepts or declines an invitation. On arrival it checks template sync
 * first and sends the user to the dashboard if sync is inactive. Otherwise it reads the invitation
 * id from the navigation parameters, loads the invitation to build the inviting-email text, and
 * checks for a no-backup-key hint. Accept publishes an event and passes the id on to the
 * code-entry page. Decline cancels the invitation and then reuses the back-button path to go to
 * the user's default system page.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Events;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Invitation;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Invitation;
using callerio.biOnyx.Mobile.FormsServices.Security;
using callerio.biOnyx.Mobile.FormsServices.Startup;
using callerio.biOnyx.Mobile.Views.Users.NewAdmin.SendInvitation;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Essentials;

namespace callerio.biOnyx.Mobile.Views.Invitation.ConfirmInvitation
{
	public class ConfirmInvitationPageViewModel : PageViewModel
	{
		private readonly IInvitationService invitationService;
		private readonly IServiceClientProvider<IInvitationServiceClient> invitationServiceClientProvider;
		private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
		private readonly ILogger<SendInvitationPageViewModel> logger;
		private readonly ApplicationStartupService applicationStartupService;
		private readonly INoBackupKeyManager noBackupKeyManager;
		private readonly IUserInteractionService userInteractionService;
		private readonly IEventAggregator eventAggregator;

		/// <summary>
		/// Set only in OnNavigatedTo and read by both commands, so a command's result depends on
		/// navigation having reached the parse step.
		/// </summary>
		private Guid InvitationId;

		private string invitedToSystemText;

		/// <summary>
		/// Reads the provider's client on every access rather than keeping one instance.
		/// </summary>
		private IUserServiceClient UserClient => userClientProvider.ServiceClient;

		private IInvitationServiceClient InvitationClient => invitationServiceClientProvider.ServiceClient;

		public string InvitedToSystemText
		{
			get => invitedToSystemText;
			set => SetProperty(ref invitedToSystemText, value);
		}

		/// <summary>
		/// Every dependency is checked for null up front, so a missing registration fails when the
		/// page is built rather than partway through navigation.
		/// </summary>
		public ConfirmInvitationPageViewModel(
			IBaseServices baseServices,
			IInvitationService invitationService,
			IServiceClientProvider<IInvitationServiceClient> invitationServiceClientProvider,
			IServiceClientProvider<IUserServiceClient> userClientProvider,
			IUserInteractionService userInteractionService,
			ApplicationStartupService applicationStartupService,
			INoBackupKeyManager noBackupKeyManager,
			IEventAggregator eventAggregator,
			ILogger<SendInvitationPageViewModel> logger) : base(baseServices)
		{
			this.invitationService = invitationService ?? throw new ArgumentNullException(nameof(invitationService));
			this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
			this.invitationServiceClientProvider = invitationServiceClientProvider ?? throw new ArgumentNullException(nameof(invitationServiceClientProvider));
			this.applicationStartupService = applicationStartupService ?? throw new ArgumentNullException(nameof(applicationStartupService));
			this.noBackupKeyManager = noBackupKeyManager ?? throw new ArgumentNullException(nameof(noBackupKeyManager));
			this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
			this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
			this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
		}

		#region NavigationAware

		/// <summary>
		/// Because this is async void, every failure must be handled inside the try below; nothing
		/// outside can observe it.
		/// </summary>
		public async override void OnNavigatedTo(INavigationParameters parameters)
		{
			IsBusy = true;
			base.OnNavigatedTo(parameters);
			try
			{
				// Runs before the id is parsed, so an inactive sync never loads the invitation.
				if (!await TemplateSyncMethodAsync().ConfigureAwait(true))
				{
					await NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
					return;
				}

				// The TryGetValue result is not checked. A missing or malformed id makes
				// Guid.Parse throw, which reaches the general catch and is shown through the
				// connection-error handler.
				parameters.TryGetValue("confirmInvitationGuid", out string confirmInvitationGuid);
				InvitationId = Guid.Parse(confirmInvitationGuid);
				var inviation = await InvitationClient.GetInvitationByIdAsync(InvitationId).ConfigureAwait(true);

				InvitedToSystemText = string.Format(Translations.InvitedToSystemText, inviation.InvitingEmail);

				// If the hint method returns false, the page leaves by popping back instead of
				// staying.
				if (!await noBackupKeyManager.ShowResetBackupHintDialogWhenNoBackupKeyAsync().ConfigureAwait(true)) await NavigationService.GoBackAsync().ConfigureAwait(true);
			}
			catch (ForbiddenException)
			{
				// This catch must come before the general Exception catch, because C# requires the
				// more specific type first. A forbidden response shows the logged-out page instead
				// of an error dialog.
				IsBusy = false;
				await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
				return;
			}
			catch (Exception ex)
			{
				IsBusy = false;
				await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
				return;
			}
			finally
			{
				// Runs on every path, including the early returns, so IsBusy always ends false.
				// The resets in the catches clear it before their awaited dialogs or navigation
				// start.
				IsBusy = false;
			}
		}

		/// <summary>
		/// Returns false only when the service says sync is inactive, after showing the update
		/// dialog. If the check itself throws, the error is logged and true is returned, so a
		/// failed check does not block the page.
		/// </summary>
		private async Task<bool> TemplateSyncMethodAsync()
		{
			try
			{
				var templateSyncActive = await InvitationClient.InsureTemplateSyncActiveAsync().ConfigureAwait(true);
				if (!templateSyncActive)
				{
					await userInteractionService.DisplayDialogAsync(Translations.DeviceUpdateRequired, Translations.UpdateToBeAbleToMakeChanges, Translations.Ok)
													.ConfigureAwait(true);
					return false;
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "cannot insure TemplateSync is active");
			}

			return true;
		}

		/// <summary>
		/// Also used after a decline. It resolves the user's default system page and goes there
		/// rather than popping the stack; a pending invitation would lead back to this page, so
		/// none is looked for. As async void it has no handler, so a failing user lookup
		/// is not caught here.
		/// </summary>
		public override async void OnBackButtonPressed()
		{
			var currentUser = await UserClient.GetCurrentUserAsync(refresh: false).ConfigureAwait(true);

			var systemPageName = await applicationStartupService.HandleDefaultSystemAsync(currentUser, checkForPendingInvitations: false).ConfigureAwait(true);
			await NavigationService.NavigateAsync(systemPageName).ConfigureAwait(true);
		}

		#endregion

		#region AcceptCommand

		/// <summary>
		/// The expression body builds a new command on every read of the property.
		/// </summary>
		public ICommand AcceptCommand => this.CreateCommand(OnAcceptAsync);

		private async Task OnAcceptAsync()
		{
			// Published before navigation, so subscribers react even if the navigation later
			// fails.
			eventAggregator.GetEvent<UserAcceptsInvitationEvent>().Publish();

			// Passes the Guid value itself under the same key that OnNavigatedTo reads.
			var navParams = new NavigationParameters
			{
				{ "confirmInvitationGuid", InvitationId }
			};

			await NavigationService.NavigateAsync("EnterInvitationCodePage", navParams).ConfigureAwait(true);
		}

		#endregion

		#region DeclineCommand

		public ICommand DeclineCommand => LoadingCommand(OnDeclineAsync);

		private async Task OnDeclineAsync()
		{
			// If cancelling throws, the navigation below is not reached.
			await invitationService.CancelInvitationAndDeleteNotificationAsync(InvitationId).ConfigureAwait(true);

			// Called without await because it is async void. This command finishes before the
			// navigation does, and a failing user lookup there does not reach this command.
			OnBackButtonPressed();
		}

		#endregion
	}
}
