/*
 * View model for a screen that offers three commands: retry the device search, ask the settings
 * service to open Bluetooth settings, or go back. The constructor wires the commands and requires
 * a settings service. OnNavigatedTo stores an optional BackNavigationPath from the incoming
 * parameters, and that value later decides where a retry navigates.
 */
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using Prism.Navigation;
using System;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;

namespace callerio.biOnyx.Mobile.Views.Onboarding.SearchDevice
{
	public class NoBluetoothAdapterAvailablePageViewModel : PageViewModel
	{
		public ICommand SearchDevicesCommand { get; set; }

		public ICommand OpenSettingsCommand { get; set; }

		public ICommand BackCommand { get; set; }

		public IOpenSettingsService OpenSettingsService { get; set; }

		public string BackNavigationPath { get; set; }

		public NoBluetoothAdapterAvailablePageViewModel(IBaseServices baseServices, IOpenSettingsService openSettingsService) : base(baseServices)
		{
			SearchDevicesCommand = this.CreateCommand(OnSearchDevicesAsync);
			OpenSettingsCommand = this.CreateCommand(OnOpenSettings);
			BackCommand = this.CreateCommand(OnBackAsync);

			// A null service throws ArgumentNullException here, at construction, instead of
			// failing later when the settings command runs.
			OpenSettingsService = openSettingsService ?? throw new ArgumentNullException(nameof(openSettingsService));
		}

		public override void OnNavigatedTo(INavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);
			// When the key is missing, TryGetValue leaves backNavigationPath null. That clears any
			// earlier path, so a retry falls back to GoBackAsync.
			parameters.TryGetValue<string>(nameof(BackNavigationPath), out var backNavigationPath);

			BackNavigationPath = backNavigationPath;
		}

		private async Task OnSearchDevicesAsync()
		{
			var navParams = new NavigationParameters
			{
				{ "SearchFromBluetooth", true }
			};

			// Retrying goes forward to BackNavigationPath when one was passed, otherwise back to
			// the page that opened this screen; SearchFromBluetooth tells the target page the
			// search restarts from this screen.
			if (string.IsNullOrEmpty(BackNavigationPath))
			{
				await NavigationService.GoBackAsync(navParams).ConfigureAwait(true);
				return;
			}

			await NavigationService.NavigateAsync(BackNavigationPath, navParams).ConfigureAwait(true);
		}

		private void OnOpenSettings() 
		{
			OpenSettingsService.OpenBluetoothSettings();
		}

		private async Task OnBackAsync()
		{
			var navParams = new NavigationParameters
			{
				{ "BackFromBluetooth", true }
			};

			// BackFromBluetooth tells the previous page the user left without retrying, as
			// distinct from the SearchFromBluetooth flag sent on retry.
			await NavigationService.GoBackAsync(navParams).ConfigureAwait(true);
		}
	}
}
