/*
 * Drives the page shown after a recovery admin is chosen: Initialize takes the admin from the
 * navigation parameters and builds the notice text, then arriving on the page files a new key
 * recovery request for that admin and keeps its id. The user can continue to the recovery code
 * page, which receives both the admin and the request id, or go back to the dashboard through
 * Later or the back button.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.Errors;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Restore;
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Restore.FromAdmin
{
	/// <inheritdoc />
	public class NotifyAdminPageViewModel : PageViewModel, IInitialize
	{
		private readonly IKeyRecoveryHandlingService systemKeyRecoveryService;
		private readonly IUserInteractionService userInteraction;

		/// <summary>
		/// Holds its default value until HandleNewRequestAsync returns, so continuing before then
		/// passes no real request id.
		/// </summary>
		private Guid requestId;
		public string Text
		{
			get => text;
			set => SetProperty(ref text, value);
		}

		private string text;

		public UserOverviewDTO SelectedAdmin
		{
			get => selectedAdmin;
			set => SetProperty(ref selectedAdmin, value);
		}

		private UserOverviewDTO selectedAdmin;
		public ICommand LaterCommand => this.CreateCommand(OnLaterCommandAsync);
		public ICommand ContinueCommand => this.CreateCommand(OnContinueAsync);

		/// <inheritdoc />
		public NotifyAdminPageViewModel(IBaseServices baseServices, 
			IUserInteractionService userInteraction,
			IKeyRecoveryHandlingService systemKeyRecoveryService) : base(baseServices)
		{
			this.systemKeyRecoveryService = systemKeyRecoveryService ?? throw new ArgumentNullException(nameof(systemKeyRecoveryService));
			this.userInteraction = userInteraction ?? throw new ArgumentNullException(nameof(userInteraction));
		}

		/// <inheritdoc />
		public override async void OnBackButtonPressed()
		{
			await NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
		}

		/// <inheritdoc />
		public override async void OnNavigatedTo(INavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);
			await HandleOnNavigatedToAsync().ConfigureAwait(true);
		}

		/// <summary>
		/// Repeats the request until it succeeds or the user declines the retry; IsBusy is reset in
		/// finally on every pass.
		/// </summary>
		internal async Task HandleOnNavigatedToAsync()
		{
			var retry = true;
			while (retry)
			{
				IsBusy = true;

				try
				{
					var result = await systemKeyRecoveryService.HandleNewRequestAsync(SelectedAdmin).ConfigureAwait(true);
					requestId = result;
					retry = false;
				}
				catch (Exception)
				{
					// The dialog's answer becomes the loop condition, so a false answer sends the
					// page to the dashboard and ends the loop.
					retry = await userInteraction.DisplayDialogAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, Translations.Retry, Translations.Ok).ConfigureAwait(true);
					
					if (!retry)
						await NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
				}
				finally
				{
					IsBusy = false;
				}
			}
		}

		/// <inheritdoc />
		public void Initialize(INavigationParameters parameters)
		{
			// Prism calls Initialize before OnNavigatedTo, so SelectedAdmin is set before the
			// request is filed; a missing key throws instead.
			if (parameters.TryGetValue<UserOverviewDTO>("SelectedAdmin", out var selectedAdmin))
			{
				SelectedAdmin = selectedAdmin;
				// A null admin or name leaves the placeholder empty instead of throwing.
				Text = string.Format(Translations.NotificationSentText, selectedAdmin?.Name ?? string.Empty);
			}
			else
				ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "SelectedAdmin");
		}

		private async Task OnContinueAsync()
		{
			var parameter = new NavigationParameters
			{
				{ "SelectedAdmin", SelectedAdmin },
				{ "RequestGuid", requestId }
			};
			await NavigationService.NavigateAsync(nameof(EnterRecoveryCodePage), parameter).ConfigureAwait(true);
		}

		private async Task OnLaterCommandAsync()
		{
			await NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
		}
	}
}
