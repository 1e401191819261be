/*
 * Loads the current user and the group overview list for a dashboard tab, and shows the groups in
 * a collection that can be filtered by name. InitializeAsync fetches the user and hands it to the
 * tab header view model. Navigating to the page and RefreshCommand both run the same group-loading
 * routine. A ForbiddenException sends the app to "UserLoggedOutPage", and any other failure is
 * shown as a data-access error. Whenever IsBusy turns true, the list is swapped for four blank
 * placeholder groups until a load replaces them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.ViewModels;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Group;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Dashboard.Components;
using callerio.biOnyx.Shared.Helpers;
using callerio.biOnyx.Shared.Models.DTO.Group;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Xamarin.CommunityToolkit.Extensions;

namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.GroupOverview
{
	public class GroupOverviewPageViewModel : PageViewModel, IInitializeAsync
	{
		private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
		private readonly IServiceClientProvider<IGroupServiceClient> groupClientProvider;
		private readonly IUserInteractionService userInteractionService;

		/// <summary>
		/// The provider is read on every access, so each call uses whatever client the provider
		/// holds at that moment rather than one cached here.
		/// </summary>
		private IGroupServiceClient GroupClient => groupClientProvider.ServiceClient;

		private IUserServiceClient UserClient => userClientProvider.ServiceClient;

		private UserDTO currentUser;
		public UserDTO CurrentUser
		{
			get => currentUser;
			set
			{
				SetProperty(ref currentUser, value);
				// The SetProperty result is ignored, so the header is given the user on every set,
				// even when the value did not change.
				TabHeaderViewModel.CurrentUser = CurrentUser;
			}
		}

		private FilterableCollectionComponentViewModel<GroupOverviewDTO> filtererGroupsViewModel;
		public FilterableCollectionComponentViewModel<GroupOverviewDTO> FilteredGroupsViewModel
		{
			get => filtererGroupsViewModel;
			set => SetProperty(ref filtererGroupsViewModel, value);
		}

		public TabHeaderComponentViewModel TabHeaderViewModel { get; }

		public ICommand RefreshCommand { get; }

		public GroupOverviewPageViewModel(IServiceClientProvider<IGroupServiceClient> groupClientProvider,
		                                  IServiceClientProvider<IUserServiceClient> userClientProvider,
		                                  IUserInteractionService userInteractionService,
		                                  TabHeaderComponentViewModel tabHeaderViewModel,
		                                  IBaseServices baseServices,
		                                  ILogger<GroupOverviewPageViewModel> logger)
			: base(baseServices)
		{
			this.groupClientProvider  = groupClientProvider ?? throw new ArgumentNullException(nameof(groupClientProvider));
			this.userClientProvider   = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
			this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
			TabHeaderViewModel        = tabHeaderViewModel ?? throw new ArgumentNullException(nameof(tabHeaderViewModel));

			// Refresh reuses the navigation load path, so it gets the same busy handling and error
			// handling.
			RefreshCommand = this.CreateCommand(HandleOnNavigatedToAsync);
		}

		public async Task InitializeAsync(INavigationParameters parameters)
		{
			try
			{
				// ConfigureAwait(true) resumes on the captured context, so the CurrentUser change
				// notification is raised there.
				var currentUser = await UserClient.GetCurrentUserAsync().ConfigureAwait(true);
				CurrentUser = currentUser;
			}
			catch (ForbiddenException)
			{
				// A forbidden response is handled by leaving the page rather than by showing an
				// error.
				await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
			}
			catch (Exception ex)
			{
				await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle,
				                                               Translations.DataAccessErrorMessage,
				                                               ex)
				                            .ConfigureAwait(true);
			}
		}

		/// <summary>
		/// The override is async void and cannot return a task, so HandleOnNavigatedToAsync handles
		/// its own exceptions.
		/// </summary>
		public override async void OnNavigatedTo(INavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);
			await HandleOnNavigatedToAsync()
				.ConfigureAwait(true);
		}

		internal async Task HandleOnNavigatedToAsync()
		{
			try
			{
				await LoadGroupsAsync().ConfigureAwait(true);
				// DeactivateBusyDelayed is called on the success path and on both catch paths.
				DeactivateBusyDelayed();
			}
			catch (ForbiddenException)
			{
				// It is called before navigating away as well.
				DeactivateBusyDelayed();
				await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
			}
			catch (Exception? ex)
			{
				DeactivateBusyDelayed();
				await userInteractionService
				     .DisplayErrorAsync(Translations.DataAccessErrorTitle,
				                        Translations.DataAccessErrorMessage,
				                        ex)
				     .ConfigureAwait(true);
			}
		}

		private async Task LoadGroupsAsync()
		{
			var groups = await GroupClient.GetGroupOverviewForCurrentSystemAsync().ConfigureAwait(true);

			// Each load builds a new collection, which replaces the placeholders or the previous
			// result, and it filters with FilterGroup.
			FilteredGroupsViewModel = new FilterableCollectionComponentViewModel<GroupOverviewDTO>(groups,
				FilterGroup);
		}

		private void CreateBusyDummyGroups()
		{
			var dummyGroups = new List<GroupOverviewDTO>(4);
			// Four entries with an empty Name and Id 0.
			for (int i = 0; i < 4; i++)
			{
				dummyGroups.Add(new GroupOverviewDTO()
				{
					Name = string.Empty,
					Id = 0
				});
			}
			// The filter accepts every item, so any filter text still leaves all four placeholders
			// visible.
			FilteredGroupsViewModel = new FilterableCollectionComponentViewModel<GroupOverviewDTO>(dummyGroups,
				(g, s) => true);
		}

		/// <summary>
		/// Keeps a group when ContainsSubstringCultureAware reports that its Name contains
		/// filterText.
		/// </summary>
		private bool FilterGroup(GroupOverviewDTO group, string filterText) =>
			group.Name.ContainsSubstringCultureAware(filterText);

		protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
		{
			base.OnPropertyChanged(args);

			// This reacts only when IsBusy becomes true, not when it is cleared, so the
			// placeholders stay until a load assigns real groups.
			if (args.PropertyName == nameof(IsBusy) && IsBusy)
			{
				CreateBusyDummyGroups();
			}
		}
	}
}
