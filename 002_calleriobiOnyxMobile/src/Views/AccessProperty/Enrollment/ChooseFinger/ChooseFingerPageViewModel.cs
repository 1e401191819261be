using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard;
using callerio.biOnyx.Shared.Models.DTO;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.ChooseFinger
{
    /// <summary>
    /// Wizard step where the user picks which finger to enrol, among the fingers not yet enrolled
    /// for the user of the enrollment; forward goes on to the enrollment hint with that finger.
    /// </summary>
    public class ChooseFingerPageViewModel : WizardStepPageViewModel, IInitializeAsync
    {
        private readonly IServiceClientProvider<IEnrollAccessPropertyWizard> enrollAccessPropertyWizardProvider;
        private readonly IServiceClientProvider<IAccessPropertyServiceClient> accessPropertyClientProvider;
        private readonly IUserInteractionService userInteractionService;

        private IList<FingerIdentifier> selectableFingers = new List<FingerIdentifier>();
        private FingerIdentifier? selectedFinger;

        private IEnrollAccessPropertyWizard EnrollAccessPropertyWizard => this.enrollAccessPropertyWizardProvider.ServiceClient;

        private IAccessPropertyServiceClient AccessPropertyClient => this.accessPropertyClientProvider.ServiceClient;

        public ChooseFingerPageViewModel(IServiceClientProvider<IEnrollAccessPropertyWizard> enrollAccessPropertyWizardProvider,
            IServiceClientProvider<IAccessPropertyServiceClient> accessPropertyClientProvider,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices) : base(baseServices)
        {
            this.enrollAccessPropertyWizardProvider = enrollAccessPropertyWizardProvider ?? throw new ArgumentNullException(nameof(enrollAccessPropertyWizardProvider));
            this.accessPropertyClientProvider = accessPropertyClientProvider ?? throw new ArgumentNullException(nameof(accessPropertyClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
        }

        /// <summary>
        /// The fingers of both hands that the user has not enrolled yet.
        /// </summary>
        public IList<FingerIdentifier> SelectableFingers
        {
            get => this.selectableFingers;
            private set => this.SetProperty(ref this.selectableFingers, value);
        }

        /// <summary>
        /// Null until the user picks a finger; setting it re-evaluates the forward command.
        /// </summary>
        public FingerIdentifier? SelectedFinger
        {
            get => this.selectedFinger;
            set
            {
                this.SetProperty(ref this.selectedFinger, value);
                this.StepForwardCommand.RaiseCanExecuteChanged();
            }
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                this.IsBusy = true;
                await this.LoadSelectableFingersAsync().ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                await this.NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                await this.userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        internal override bool CanGoForward(object payload)
        {
            return this.SelectedFinger != null;
        }

        internal override async Task GoForwardAsync(object payload)
        {
            if (this.EnrollAccessPropertyWizard.EnrollData is not FingerEnrollmentData enrollmentData)
            {
                throw new InvalidOperationException($"Unexpected: the enrollment data is not of type {nameof(FingerEnrollmentData)}.");
            }

            // With the finger set, the enrollment goes on as the wizard does when a finger was
            // given at the start: to the hint page, which receives the enrollment data.
            enrollmentData.Finger = this.SelectedFinger.Value;

            var result = new WizardNavigationResult("EnrollmentHintPage", new NavigationParameters
            {
                { "EnrollmentData", enrollmentData }
            });
            await this.NavigationService.NavigateAsync(result).ConfigureAwait(true);
        }

        private async Task LoadSelectableFingersAsync()
        {
            Guid userId = this.EnrollAccessPropertyWizard.EnrollData.UserId;
            IEnumerable<FingerDTO> fingers = await this.AccessPropertyClient.GetEnrolledFingersForUserAsync(userId).ConfigureAwait(true);
            var enrolledFingers = fingers.Where(finger => finger.IsEnrolled).Select(finger => finger.FingerId).ToHashSet();

            // The real fingers are -5 (left little finger) to 5 (right little finger) without 0;
            // Distinct drops the alias names of the same values.
            this.SelectableFingers = Enum.GetValues(typeof(FingerIdentifier))
                .Cast<FingerIdentifier>()
                .Where(finger => finger != FingerIdentifier.None && Math.Abs((int)finger) <= 5)
                .Distinct()
                .OrderBy(finger => (int)finger)
                .Where(finger => !enrolledFingers.Contains(finger))
                .ToList();
        }
    }
}
