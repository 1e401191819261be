using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.Errors;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Logs
{
    /// <summary>
    /// Shows one log entry; it is opened from the log list, and the selection it received is handed
    /// back on return.
    /// </summary>
    public class LogDetailsPageViewModel : PageViewModel, IInitializeAsync
    {
        private readonly IClipboard clipboard;
        private Guid userId;
        private int accessPointId;
        private string deviceId;
        private LogsOverviewViewModel logOverview;

        /// <summary>
        /// Gets or sets a value indicating the user details
        /// </summary>
        public UserDetailsDTO UserDetails { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the log overview
        /// </summary>
        public LogsOverviewViewModel LogOverview { 
            get { return logOverview; } 
            set { SetProperty(ref logOverview, value); } 
        }

        /// <summary>
        /// Gets a command for long tapping
        /// </summary>
        public ICommand LongTapCommand { get; }

        /// <summary>
        /// Gets the command to navigate back to the <see cref="Views.Logs.LogsPage"/>
        /// </summary>
        public ICommand GoBackCommand { get; }

        /// <summary>
        /// Gets the id of the user of the log entry
        /// </summary>
        public string UserId
        {
            get
            {
                // Every link in the chain may be missing; an empty Guid is treated like no user,
                // and the empty string is shown then.
                if(LogOverview != null && LogOverview.LogEntry != null && LogOverview.LogEntry.UserInfo != null && LogOverview.LogEntry.UserInfo.Id != Guid.Empty)
                {
                    return LogOverview.LogEntry.UserInfo.Id.ToString();
                }
                return "";
            }
        }

        public LogDetailsPageViewModel(IBaseServices baseServices, IClipboard clipboard) : base(baseServices)
        {
            if (clipboard is null)
            {
                throw new ArgumentNullException(nameof(clipboard));
            }

            this.clipboard = clipboard;

            LongTapCommand = this.CreateCommand<string>(SaveToClipboardAsync);
            GoBackCommand = this.CreateCommand(GoBackAsync);
        }

        /// <summary>
        /// Goes back to the <seealso cref="Views.Logs.LogsPage"/>
        /// </summary>
        /// <returns></returns>
        private async Task GoBackAsync()
        {            
            // Only one selection is passed back, checked in order user, access point, device;
            // InitializeAsync stores at most one of them, so the others stay at their defaults.
            // When none is set, null is passed and the log list gets no selection.
            await NavigationService.GoBackAsync(!userId.Equals(Guid.Empty) ? new NavigationParameters{ { "SelectedUserId", userId }} : accessPointId != 0 ? new NavigationParameters { { "SelectedAccessPointId", accessPointId} } : !string.IsNullOrEmpty(deviceId) ? new NavigationParameters { { "SelectedDeviceId", deviceId } } : null).ConfigureAwait(true);
        }

        /// <summary>
        /// Copy the content of the column to clipboard
        /// </summary>
        /// <param name="text">The text of the long tapped item</param>
        /// <returns></returns>
        private async Task SaveToClipboardAsync(string text)
        {
            // The clipboard is written before the notice, so the toast confirms a copy that has
            // already finished.
            await clipboard.SetTextAsync(text).ConfigureAwait(true);
            // The toast stays for 3000 milliseconds and shows the copied text inside the localized
            // message.
            await Application.Current.MainPage.DisplayToastAsync(string.Format(Translations.ClipboardCopied, text), 3000).ConfigureAwait(true);
        }

        /// <summary>
        /// Initialize the log overview for the user, access point or device.
        /// </summary>
        /// <param name="parameters">Navigation parameters</param>
        /// <returns></returns>
        public Task InitializeAsync(INavigationParameters parameters)
        {
            // The log overview is required; without it the page has nothing to show and
            // initialization throws.
            if (parameters.TryGetValue("LogOverview", out LogsOverviewViewModel logOverview))
            {
                LogOverview = logOverview;
                RaisePropertyChanged(nameof(LogOverview));
                // UserId is computed from LogOverview and has no setter of its own, so the binding
                // must be told it changed along with it.
                RaisePropertyChanged(nameof(UserId));
            } else
            {
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), nameof(LogOverview));
            }

            if(parameters.TryGetValue("UserDetails", out UserDetailsDTO userDetails))
            {
                UserDetails = userDetails;
                RaisePropertyChanged(nameof(UserDetails));
            }

            // Exactly one selection key is required; an empty Guid, a zero id or an empty device
            // id counts as absent. Without any of them initialization throws, naming LogOverview
            // as the missing value.
            if (parameters.TryGetValue("SelectedUserId", out Guid userId) && userId != Guid.Empty)
            {
                this.userId = userId;
            }
            else if (parameters.TryGetValue("SelectedAccessPointId", out int accessPointId) && accessPointId != 0)
            {
                this.accessPointId = accessPointId;
            }
            else if (parameters.TryGetValue("SelectedDeviceId", out string deviceId) && !string.IsNullOrEmpty(deviceId)) {
                this.deviceId = deviceId;
            } else
            {
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), nameof(LogOverview));
            }

            return Task.CompletedTask;
        }
    }
}
