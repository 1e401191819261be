/*
 * Page view model whose continue command navigates to the page named "SelectAdminUserPage".
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using System;
using System.Windows.Input;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Views.Restore.FromAdmin
{
	public class RestoreFromAdminStartPageViewModel : PageViewModel
	{
		public RestoreFromAdminStartPageViewModel(IBaseServices baseServices) : base(baseServices)
		{
		}

		#region Commands
		/// <summary>
		/// Because this property is expression-bodied, CreateCommand is called again on every read.
		/// </summary>
		public ICommand ContinueCommand => this.CreateCommand(OnContinueAsync);
		#endregion

		private async Task OnContinueAsync()
		{
			// ConfigureAwait(true) resumes on the captured context after navigation finishes.
			await NavigationService.NavigateAsync("SelectAdminUserPage").ConfigureAwait(true);
		}
	}
}
