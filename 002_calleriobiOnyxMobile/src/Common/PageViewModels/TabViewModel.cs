/*
 * Base view model for a tab page, driven by Prism's IActiveAware flag. The first time the tab
 * becomes active it runs InitializeOnFirstActivationAsync and then InitializeOnFirstActivation.
 * After that, every activation calls TabActivated and every deactivation calls TabLeaving, and
 * both forward to the shared TabHeaderComponentViewModel. The header is linked in the constructor
 * and unlinked in Destroy. The header also receives this tab's synchronization state and supplies
 * the status bar color.
 */
using System;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.IotDeviceStatus;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Views.Dashboard.Components;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Prism;
using Prism.Navigation;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Common.PageViewModels
{
    public class TabViewModel : BasePageViewModel, IActiveAware, INavigatedAware
    {
        /// <summary>
        /// IsActiveHandling sets this before any initialization runs, so the override hooks do not
        /// need to set it.
        /// </summary>
        protected bool TabInitialized = false;
        protected readonly IRuntimePlatform runtimePlatform;

        protected override Color StatusBarColor => TabHeaderViewModel.AccountInformationBackgroundColor;

        public TabHeaderComponentViewModel TabHeaderViewModel { get; }

        public TabViewModel(
            IBaseServices baseServices,
            TabHeaderComponentViewModel tabHeaderViewModel,
            IRuntimePlatform runtimePlatform) : base(baseServices)
        {
            TabHeaderViewModel = tabHeaderViewModel ?? throw new ArgumentNullException(nameof(tabHeaderViewModel));
            this.runtimePlatform = runtimePlatform ??
                                   throw new ArgumentException(null, nameof(runtimePlatform));

            // Pairs with UnregisterTabPageViewModel in Destroy.
            TabHeaderViewModel.RegisterTabPageViewModel(this);

            IsActiveChanged += IsActiveHandling;
        }

        public virtual void IotDeviceStatusService_DeviceStatusUpdate(object sender,
            DeviceStatusUpdatedEventArgs e)
        {
            //do not implement anything
        }

        private async void IsActiveHandling(object sender, EventArgs e)
        {
            if (IsActive)
            {
                if (!TabInitialized)
                {
                    // The flag is set before the await. If the tab is deactivated and reactivated
                    // while InitializeOnFirstActivationAsync is still pending, the second
                    // activation skips initialization and goes straight to TabActivated.
                    TabInitialized = true;
                    // ConfigureAwait(true) resumes on the captured context. The synchronous hook
                    // and TabActivated then run on the same context that raised the event.
                    await InitializeOnFirstActivationAsync().ConfigureAwait(true);
                    InitializeOnFirstActivation();
                }

                TabActivated();
            }
            else
            {
                TabLeaving();
            }
        }

        /// <summary>
        /// Overrides may skip calling base, because the flag is already true when these hooks run
        /// from IsActiveHandling.
        /// </summary>
        public virtual Task InitializeOnFirstActivationAsync()
        {
            TabInitialized = true;
            return Task.CompletedTask;
        }
        
        public virtual void InitializeOnFirstActivation()
        {
            TabInitialized = true;
        }

        /// <summary>
        /// This is async void, so IsActiveHandling does not wait for the header's TabActivatedAsync
        /// to finish.
        /// </summary>
        public virtual async void TabActivated()
        {
            await TabHeaderViewModel.TabActivatedAsync(NavigationService).ConfigureAwait(true);
        }

        public virtual async void TabLeaving()
        {
            await TabHeaderViewModel.TabLeavingAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Detaching the handler and unregistering from the header stops further activation calls
        /// reaching this instance.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            
            IsActiveChanged -= IsActiveHandling;
            TabHeaderViewModel?.UnregisterTabPageViewModel(this);
        }

        private bool _isActive;

        public bool IsActive
        {
            get => _isActive;
            // Setting the property raises IsActiveChanged through the callback given to
            // SetProperty, and that event drives IsActiveHandling.
            set => SetProperty(ref _isActive, value, RaiseIsActiveChanged);
        }

        public event EventHandler IsActiveChanged;

        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        private SystemSynchronizationStateDTO systemSynchronizationState;
        public SystemSynchronizationStateDTO SystemSynchronizationState
        {
            get => systemSynchronizationState;
            set
            {
                SetProperty(ref systemSynchronizationState, value);
                // The property getter is read after SetProperty, so the header receives the stored
                // value.
                TabHeaderViewModel.SystemSynchronizationState = SystemSynchronizationState;
            }
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
            //do not implement anything
        }

        /// <summary>
        /// On iOS, a 1 ms delay yields first and then base.OnAppearing is called. The comparison is
        /// ordinal and case-sensitive, so only the exact string "iOS" matches, and every other
        /// platform does nothing here.
        /// </summary>
        public virtual async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (runtimePlatform.Platform.Equals("iOS", StringComparison.Ordinal))
            {
                await Task.Delay(1).ConfigureAwait(true);
                base.OnAppearing();
            }
        }
    }
}
