using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard.Metadata;
using callerio.biOnyx.Mobile.Common.Wizard;

using Prism.Navigation;

using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard
{
    /// <summary>
    /// Wizard that controls the enrollment of a new access property. e.g. a finger or a card
    /// This wizard also allows to choose between different access property identifiers.
    /// </summary>
    public class LmEnrollAccessPropertyWizard : IEnrollAccessPropertyWizard
    {
        /// <summary>
        /// Only these device types count as identification devices at the local access point;
        /// devices of other types are left out of the device list.
        /// </summary>
        private static readonly ImmutableHashSet<DeviceTypeEnum> IdentificationDeviceTypes =
            ImmutableHashSet.Create
            (
                DeviceTypeEnum.IdentificationUnit,
                DeviceTypeEnum.IdentificationUnitRelay,
                DeviceTypeEnum.IdentificationUnitRelayOutput,
                DeviceTypeEnum.IdentificationUnitPinCode
            );


        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;

        /// <summary>
        /// Read through the provider on every access rather than cached, so the current client is
        /// always used.
        /// </summary>
        private IStateSynchronizer StateSynchronizer => this.stateSynchronizerProvider.ServiceClient;


        public EnrollmentData EnrollData { get; private set; }

        public ChooseAccessPointResult ChooseAccessPointResult { get; private set; }

        public ChooseAccessPropertyTypeResult ChooseAccessPropertyTraitResult { get; private set; }


        public LmEnrollAccessPropertyWizard(IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider)
        {
            this.stateSynchronizerProvider = stateSynchronizerProvider ?? throw new ArgumentNullException(nameof(stateSynchronizerProvider));
        }

        /* In local mode, the first phase of the enrollment process is different from the online mode of the app.
         * 
         * In online mode, the user chooses the access point and the access property type in separate steps.
         *
         * In local mode, the access point of the connected system is used without prompting the user,
         * together with its identification devices, and the access property type is always a finger.
         */
        /// <summary>
        /// Starts the enrollment of a new access property at the access point of the local mode system.
        /// </summary>
        /// <returns></returns>
        public async Task<WizardNavigationResult> StartEnrollNewAccessPropertyAsync(EnrollmentData data)
        {
            // Works from the cached local system without cancellation; a missing access point
            // makes enrollment impossible and is thrown.
            var lmSystem = await this.StateSynchronizer.LoadFromCacheAsync(CancellationToken.None).ConfigureAwait(false);
            if (lmSystem.AccessPoint is null)
            {
                throw new InvalidOperationException("Access point ID is unavailable.");
            }

            var currentAccessPointId = lmSystem.AccessPoint.Id;


            // Local mode has no type selection step, so the trait is fixed to Finger up front.
            this.ChooseAccessPropertyTraitResult = new ChooseAccessPropertyTypeResult(AccessPropertyTypeEnum.Finger);


            // Built to match the online result shape so that later pages can read
            // SelectedDeviceDetail in the same way. SelectionSkipped marks that no access point
            // was chosen by the user.
            this.ChooseAccessPointResult = new ChooseAccessPointResult
            (
                new AccessPointDeviceDetailsDTO
                {
                    AccessPointId = currentAccessPointId,
                    IdentificationDevices =
                        (
                            from d in lmSystem.Devices
                            where LmEnrollAccessPropertyWizard.IdentificationDeviceTypes.Contains(d.DeviceType)
                            select new DeviceAccessPointOverviewDTO
                            {
                                DeviceId = d.Id,
                                DeviceType = d.DeviceType,
                                FunctionCount = d.NumOfRelays,
                                Name = d.Name,
                                OnlineStatus = DeviceOnlineStatus.Online,
                                SystemStatus = DeviceSystemStatus.Ok,
                            }
                        )
                        .ToList()
                },
                selectionSkipped: true
            );


            this.EnrollData = data;
            // Overwrites any access point id passed in with the id of the connected system.
            this.EnrollData.UpdateAccessPointId(currentAccessPointId);

            string navigationPath;
            // As in online mode, a finger that was already chosen skips straight to the hint page
            // with the enrollment data.
            if (this.EnrollData.HasAccessProperty())
            {
                navigationPath = "EnrollmentHintPage";
                var navigationParameters = new NavigationParameters
                {
                    { "EnrollmentData", this.EnrollData }
                };
                return new WizardNavigationResult(navigationPath, navigationParameters);
            }
            else
            {
                navigationPath = "ChooseFingerPage";
                return new WizardNavigationResult(navigationPath, null);
            }
        }


        /// <summary>
        /// Local mode never runs the separate type or move-to-access-point steps; start sets up
        /// their results directly.
        /// </summary>
        public WizardNavigationResult CompleteChooseAccessPropertyTypeStep(ChooseAccessPropertyTypeResult chooseAccessPropertyTypeResult)
        {
            throw new NotSupportedException();
        }

        public WizardNavigationResult CompleteMoveToAccessPointStep(ChooseAccessPointResult chooseAccessPointResult)
        {
            throw new NotSupportedException();
        }

        public WizardNavigationResult CompleteMoveToAccessPointStep()
        {
            throw new NotSupportedException();
        }
    }
}
