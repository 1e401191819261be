using System;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using callerio.biOnyx.Mobile.Helper;
using Prism.Mvvm;
using Prism.Navigation;
using Shiny;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Common.PageViewModels
{
    /// <summary>
    /// Base of every page view model: the common services, navigation, the busy state, the app's
    /// mode and commands. Whenever the page appears the platform status bar takes the page's
    /// colour.
    /// </summary>
    public class BasePageViewModel : BindableBase, IDestructible, ICommandExecutionContext
    {
        private bool isBusy;

        /// <summary>
        /// Counts the Activate/DeactivateBusyDelayed calls; a delayed change only applies when no
        /// later call came in meanwhile.
        /// </summary>
        private int busyVersion;

        public BasePageViewModel(IBaseServices baseServices)
        {
            this.BaseServices = baseServices ?? throw new ArgumentNullException(nameof(baseServices));

            // Connectivity changes re-evaluate the no-internet banner.
            this.BaseServices.connectivity?.WhenChanged().Subscribe(_ => this.RaisePropertyChanged(nameof(this.HasNoInternetButRequired)));
        }

        protected IBaseServices BaseServices { get; }

        public INavigationServiceExt NavigationService => this.BaseServices.navigationServiceExt;

        public bool IsBusy
        {
            get => this.isBusy;
            set => this.SetProperty(ref this.isBusy, value);
        }

        public bool IsBionyxMode => this.BaseServices.appStateService?.OnboardingMode == OnboardingMode.BionyxMode;

        public bool IsLocalMode => this.BaseServices.appStateService?.OnboardingMode == OnboardingMode.LocalNetworkMode;

        /// <summary>
        /// True when the page needs the cloud (Bionyx mode) and there is no internet access; the
        /// page templates then show the no-cloud banner instead of the content.
        /// </summary>
        public virtual bool HasNoInternetButRequired =>
            this.IsBionyxMode && this.BaseServices.connectivity != null && this.BaseServices.connectivity.Access != Shiny.Net.NetworkAccess.Internet;

        /// <summary>
        /// The colour the status bar takes while the page is shown; pages override it.
        /// </summary>
        protected virtual Color StatusBarColor =>
            ResourceLocalizer.GetResourceByName(ResourceColorNames.StatusBarDefaultColor) is Color color ? color : Color.Default;

        /// <summary>
        /// Called when the page appears.
        /// </summary>
        public virtual void OnAppearing()
        {
            this.SetStatusBarColor(this.StatusBarColor);
            this.RaisePropertyChanged(nameof(this.HasNoInternetButRequired));
        }

        public virtual void OnDisappearing()
        {
        }

        /// <summary>
        /// Passes the colour to the platform's status bar service, when one is registered.
        /// </summary>
        public void SetStatusBarColor(Color color)
        {
            if (color == Color.Default)
            {
                return;
            }

            ShinyHost.Resolve<IStatusBarService>()?.SetStatusBarColor(color);
        }

        /// <summary>
        /// Called by Prism when the page is removed from the navigation stack.
        /// </summary>
        public virtual void Destroy()
        {
        }

        /// <summary>
        /// Sets <see cref="IsBusy"/> after the delay unless DeactivateBusyDelayed is called
        /// first, so short operations do not flash the busy indicator.
        /// </summary>
        protected void ActivateBusyDelayed(int delayInMilliseconds = SystemParams.BusyDelay)
        {
            this.SetBusyDelayed(true, delayInMilliseconds);
        }

        /// <summary>
        /// Clears <see cref="IsBusy"/> after the delay (at once for 0) and cancels a pending
        /// activation.
        /// </summary>
        protected void DeactivateBusyDelayed(int delayInMilliseconds = 0)
        {
            this.SetBusyDelayed(false, delayInMilliseconds);
        }

        /// <summary>
        /// A command that shows the busy state while it runs.
        /// </summary>
        protected ICommandAdapter LoadingCommand(Func<Task> execute)
        {
            return this.CreateCommand(() => this.RunBusyAsync(execute));
        }

        protected ICommandAdapter LoadingCommand<T>(Func<T, Task> execute)
        {
            return this.CreateCommand<T>(parameter => this.RunBusyAsync(() => execute(parameter)));
        }

        protected ICommandAdapter CreateCommand(Func<Task> execute, Func<bool> canExecute = null)
        {
            return CommandExecutionContextExtensions.CreateCommand(this, execute, canExecute);
        }

        protected ICommandAdapter CreateCommand(Action execute, Func<bool> canExecute = null)
        {
            return CommandExecutionContextExtensions.CreateCommand(this, execute, canExecute);
        }

        protected ICommandAdapter CreateCommand<T>(Func<T, Task> execute, Func<T, bool> canExecute = null)
        {
            return CommandExecutionContextExtensions.CreateCommand(this, execute, canExecute);
        }

        protected ICommandAdapter CreateCommand<T>(Action<T> execute, Func<T, bool> canExecute = null)
        {
            return CommandExecutionContextExtensions.CreateCommand(this, execute, canExecute);
        }

        protected Task InvokeOnMainThreadAsync(Func<Task> action)
        {
            return MainThread.InvokeOnMainThreadAsync(action);
        }

        protected Task InvokeOnMainThreadAsync(Action action)
        {
            return MainThread.InvokeOnMainThreadAsync(action);
        }

        private async Task RunBusyAsync(Func<Task> execute)
        {
            this.IsBusy = true;
            try
            {
                await execute().ConfigureAwait(true);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        private async void SetBusyDelayed(bool busy, int delayInMilliseconds)
        {
            int version = Interlocked.Increment(ref this.busyVersion);
            if (delayInMilliseconds > 0)
            {
                await Task.Delay(delayInMilliseconds).ConfigureAwait(true);
            }

            if (version == this.busyVersion)
            {
                this.IsBusy = busy;
            }
        }
    }
}
