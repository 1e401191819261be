/*
 * Wires Prism events to background jobs that call user, template, device-replacement, language,
 * integrity and device-rule services. InitBackgroundWorkerService must run before any of these
 * events are handled, because it makes the subscriptions. Each call to it adds another full set of
 * subscriptions. Most handlers are deferred a fixed number of seconds on the Rx default scheduler.
 * Three of them first check that a current user, the app state's current system and the user's own
 * system all exist. Every handler catches and logs its own exceptions, so a failed job never
 * reaches the scheduler or the event publisher.
 */
using System;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData;
using SetOnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Events;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.FormsServices.Integrity;
using callerio.biOnyx.Mobile.FormsServices.DeviceReplacement;
using callerio.biOnyx.Mobile.FormsServices.TemplateSharing;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Prism.Events;
using callerio.biOnyx.Mobile.FormsServices.PreferredLanguage;

namespace callerio.biOnyx.Mobile.FormsServices.BackgroundWorker
{
    public class BackgroundWorkerService : IBackgroundWorkerService
    {
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IAppStateService appState;
        private readonly ILogger<BackgroundWorkerService> logger;
        private readonly ITemplateSharingService templateSharingService;
        private readonly IDeviceReplacementService deviceReplacementService;
        private readonly IPreferredLanguageService preferredLanguageService;
        private readonly IIntegrityEvaluationService integrityEvaluationService;
        private readonly IServiceClientProvider<IDeviceRulesServiceClient> deviceRulesServiceProvider;
        private readonly IPreferenceStorageService preferenceStorageService;
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Read through the provider on every access, so each job uses whatever client the provider
        /// holds at that moment rather than one captured at construction.
        /// </summary>
        private IDeviceRulesServiceClient DeviceRulesService => deviceRulesServiceProvider.ServiceClient;
        private IUserServiceClient UserClient => userClientProvider.ServiceClient;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException naming that
        /// parameter before any field is used.
        /// </summary>
        public BackgroundWorkerService(IServiceClientProvider<IUserServiceClient> userClientProvider,
            IAppStateService appStateService,
            ITemplateSharingService templateSharingService,
            ILogger<BackgroundWorkerService> logger,
            IEventAggregator eventAggregator,
            IDeviceReplacementService deviceReplacementService,
            IPreferredLanguageService preferredLanguageService,
            IIntegrityEvaluationService integrityEvaluationService,
            IServiceClientProvider<IDeviceRulesServiceClient> deviceRulesServiceProvider,
            IPreferenceStorageService preferenceStorageService)
        {
            appState = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.templateSharingService =
                templateSharingService ?? throw new ArgumentNullException(nameof(templateSharingService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.deviceReplacementService =
                deviceReplacementService ?? throw new ArgumentNullException(nameof(deviceReplacementService));
            this.preferredLanguageService = preferredLanguageService ?? throw new ArgumentNullException(nameof(preferredLanguageService));
            this.integrityEvaluationService = integrityEvaluationService ?? throw new ArgumentNullException(nameof(integrityEvaluationService));
            this.deviceRulesServiceProvider = deviceRulesServiceProvider ?? throw new ArgumentNullException(nameof(deviceRulesServiceProvider));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            this.preferenceStorageService = preferenceStorageService ?? throw new ArgumentNullException(nameof(preferenceStorageService));
        }

        public void InitBackgroundWorkerService()
        {
            // ThreadOption.BackgroundThread makes Prism run the handler on a thread-pool thread,
            // so scheduling never blocks the thread that published the event.
            eventAggregator.GetEvent<UpdateApTemplatesEvent>().Subscribe(() =>
            {
                // Each event schedules its own delayed job on the default scheduler; e.g. three
                // events in quick succession give three independent runs ten
                // seconds later, not one merged run.
                Scheduler.Schedule(Scheduler.Default, TimeSpan.FromSeconds(10), async () =>
                {
                    await HandleUpdateApTemplatesAsync().ConfigureAwait(true);
                });
            }, ThreadOption.BackgroundThread);
            // A firmware-update follow-up is delayed five seconds; like the template job, each
            // published event schedules its own independent run.
            eventAggregator.GetEvent<ApplyPostFwUpdateActionEvent>().Subscribe(() =>
            {
                Scheduler.Schedule(Scheduler.Default, TimeSpan.FromSeconds(5), async () =>
                {
                    await HandleApplyPostFwUpdateSettingsAsync().ConfigureAwait(true);
                });
            }, ThreadOption.BackgroundThread);
            // The longest delay here, fifteen seconds, applies to the default-system job.
            eventAggregator.GetEvent<ChooseDefaultSystemEvent>().Subscribe(() =>
            {
                Scheduler.Schedule(Scheduler.Default, TimeSpan.FromSeconds(15), async () =>
                {
                    await HandleChooseDefaultSystemAsync().ConfigureAwait(true);
                });
            }, ThreadOption.BackgroundThread);
            // Sign-in work starts five seconds after the event, then runs the integrity check and
            // the device-rule update in sequence.
            eventAggregator.GetEvent<UserSignedInEvent>().Subscribe(() =>
            {
                Scheduler.Schedule(Scheduler.Default, TimeSpan.FromSeconds(5), async () =>
                {
                    await HandleUserSignedInAsync().ConfigureAwait(true);
                });
            }, ThreadOption.BackgroundThread);
            // This handler has no delay: the async lambda starts the integrity check as soon as
            // Prism invokes it, and its exceptions are caught inside HandleUserIsInvitedAsync.
            eventAggregator.GetEvent<UserAcceptsInvitationEvent>().Subscribe(async () =>
            {
                await HandleUserIsInvitedAsync().ConfigureAwait(true);
            }, ThreadOption.BackgroundThread);
            // SafeFireAndForget starts the task without awaiting it, so the subscriber returns
            // immediately.
            eventAggregator.GetEvent<AutoUpdateDeviceRulesEvent>()
                .Subscribe(() => HandleAutoUpdateDeviceRulesAsync().SafeFireAndForget(),
                    ThreadOption.BackgroundThread);
        }

        /// <summary>
        /// Fetches the current user and updates templates only when the user, its object id, the
        /// current system id and the own system id are all present. The arguments are passed as own
        /// system first, current system second.
        /// </summary>
        private async Task HandleUpdateApTemplatesAsync()
        {
            try
            {
                var userDto = await UserClient.GetCurrentUserAsync().ConfigureAwait(true);

                if (userDto?.UserObjectId is not null 
                    && appState.CurrentSystemId is not null
                    && userDto.OwnSystemId is not null)
                {
                    await templateSharingService.UpdateAccessPropertyTemplatesAsync(userDto.OwnSystemId.Value, appState.CurrentSystemId.Value).ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                // Failures, including a failing user lookup, are logged and swallowed, so the
                // scheduled job ends without rethrowing.
                logger.LogError(ex, "Cannot update Access Property Templates");
            }
        }

        /// <summary>
        /// If the integrity check throws, control jumps to the catch and the device-rule update
        /// below is skipped for this sign-in.
        /// </summary>
        private async Task HandleUserSignedInAsync()
        {
            try
            {
                if (integrityEvaluationService.NeedRerunIntegrityCheck())
                {
                    await integrityEvaluationService.DoIntegrityCheckAsync().ConfigureAwait(true);
                }

                // The same rule logic the AutoUpdateDeviceRulesEvent triggers, so a pending flag
                // is also handled on every sign-in.
                await HandleAutoUpdateDeviceRulesAsync().ConfigureAwait(true);

            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error handling user signed in event");
            }
        }

        /// <summary>
        /// Uses the "shortly" variant of the rerun test, so whether an invitation triggers a check
        /// can differ from sign-in.
        /// </summary>
        private async Task HandleUserIsInvitedAsync()
        {
            try
            {
             
                if (integrityEvaluationService.NeedShortlyRerunIntegrityCheck())
                {
                    await integrityEvaluationService.DoIntegrityCheckAsync().ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error handling user is invited event");
            }
        }

        /// <summary>
        /// The user and system values are not passed on here; they only gate whether
        /// post-replacement actions run at all.
        /// </summary>
        private async Task HandleApplyPostFwUpdateSettingsAsync()
        {
            try
            {
                var userDto = await UserClient.GetCurrentUserAsync().ConfigureAwait(true);

                if (userDto?.UserObjectId is not null
                    && appState.CurrentSystemId is not null
                    && userDto.OwnSystemId is not null)
                {
                    await deviceReplacementService.ApplyAllPostReplacementActionAsync().ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Cannot apply post FW update settngs!");
            }
        }

        /// <summary>
        /// Same gate as the other user-dependent jobs; only the preferred-language update runs
        /// behind it.
        /// </summary>
        private async Task HandleChooseDefaultSystemAsync()
        {
            try
            {
                var userDto = await UserClient.GetCurrentUserAsync().ConfigureAwait(true);

                if (userDto?.UserObjectId is not null
                    && appState.CurrentSystemId is not null
                    && userDto.OwnSystemId is not null)
                {

                    await preferredLanguageService.UpdatePerferredLanguageAsync().ConfigureAwait(true);

                 }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error handling Choose default system!");
            }
        }
        
        /// <summary>
        /// Runs only when both hold: the onboarding mode is Mode7A and the stored
        /// "AutoUpdateDeviceRuleSet" flag is true. A missing flag counts as false.
        /// </summary>
        private async Task HandleAutoUpdateDeviceRulesAsync()
        {
            try
            {
                if (appState.OnboardingMode == SetOnboardingMode.OnboardingMode.Mode7A
                    && preferenceStorageService.GetPreference("AutoUpdateDeviceRuleSet", false))
                {
                    await DeviceRulesService.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().ConfigureAwait(true);
                    // The flag is cleared only after the update completes. If the update throws,
                    // the catch skips this line and the flag stays true, so the next sign-in or
                    // event retries.
                    preferenceStorageService.SetPreference("AutoUpdateDeviceRuleSet", false);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from reading preferences, is logged here and not
                // rethrown, so callers awaiting this method, such as the sign-in handler, continue
                // normally.
                logger.LogError(ex, "Error handling auto update device rules event");
            }
        }
    }
}
