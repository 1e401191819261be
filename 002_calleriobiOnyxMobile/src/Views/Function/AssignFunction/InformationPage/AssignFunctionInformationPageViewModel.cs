/*
 * Presents the finger chosen earlier in the assign-function wizard with an explanatory text, then
 * lets the user continue or back out. Initialize copies values from the wizard's shared
 * AssignFunctionData into bindable properties, and those values must be set before the page is
 * shown. Continue fetches the user's enrolled fingers and passes the matching one to the wizard,
 * while Back asks for confirmation before cancelling. In both cases the wizard returns the
 * navigation target and this page navigates to it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Controls.FingerSelection;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Function.AssignFunction.Wizard;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Function.AssignFunction.InformationPage
{
    /// <summary>
    /// Handles the information page in the assign function wizard.
    /// </summary>
    public class AssignFunctionInformationPageViewModel : PageViewModel, IInitialize
    {
        private readonly IAssignFunctionWizard assignFunctionWizard;
        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<IAccessPropertyServiceClient> accessPropertyClientProvider;

        private string assignFunctionInformation;
        private int selectedFinger;
        private bool isRightHand;


        public AssignFunctionInformationPageViewModel(IAssignFunctionWizard assignFunctionWizard, IUserInteractionService userInteractionService,
            IBaseServices baseServices, IServiceClientProvider<IAccessPropertyServiceClient> accessPropertyClientProvider,
                ILogger<AssignFunctionInformationPageViewModel> logger) : base(baseServices)
        {
            // Each dependency is checked up front, so a missing one throws ArgumentNullException
            // at construction instead of on first use.
            this.accessPropertyClientProvider = accessPropertyClientProvider ?? throw new ArgumentNullException(nameof(accessPropertyClientProvider));
            this.assignFunctionWizard = assignFunctionWizard ?? throw new ArgumentNullException(nameof(assignFunctionWizard));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));

            BackCommand = this.CreateCommand(BackAsync);
            ContinueCommand = this.CreateCommand(ContinueAsync);
        }

        /// <summary>
        /// The client is read from the provider on every access instead of being stored, so each
        /// call uses whichever client the provider holds at that moment.
        /// </summary>
        private IAccessPropertyServiceClient AccessPropertyClient => accessPropertyClientProvider.ServiceClient;

        /// <summary>
        /// Gets or sets the label text, which person and which access place is assigned to the function.
        /// </summary>
        public string AssignFunctionInformation
        {
            get => assignFunctionInformation;
            set => SetProperty(ref assignFunctionInformation, value);
        }

        /// <summary>
        /// Gets or sets a flag that determines whether the left or the right hand should be shown.
        /// </summary>
        public bool IsRightHand
        {
            get => isRightHand;
            set => SetProperty(ref isRightHand, value);
        }

        public int SelectedFinger
        {
            get => selectedFinger;
            set => SetProperty(ref selectedFinger, value);
        }


        public ICommand BackCommand { get; }

        public ICommand ContinueCommand { get; }

        /// <summary>
        ///     Called as soon as the user navigates to this view. Takes the navigation parameters and initializes the user input.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            // Translations.AssignFunctionInformation is used as a format string whose first
            // placeholder receives the access property's display title.
            AssignFunctionInformation = string.Format(Translations.AssignFunctionInformation, assignFunctionWizard.AssignFunctionData.AccessPropertyDisplayTitle);
            // SelectedFinger must already be set in the wizard data, because a null value makes
            // .Value throw InvalidOperationException. The numeric finger value is taken as its
            // absolute value, so -3 and 3 both yield 3. The hand is derived separately by calling
            // IsRightHand on the same finger value.
            SelectedFinger = Math.Abs((int)assignFunctionWizard.AssignFunctionData.SelectedFinger!.Value);
            IsRightHand = assignFunctionWizard.AssignFunctionData.SelectedFinger.Value.IsRightHand();
        }

        private async Task BackAsync()
        {
            // The dialog's boolean result decides the flow: true keeps the user on this page, and
            // only false cancels the assignment and navigates to the target the wizard returns.
            var confirm = await userInteractionService.DisplayDialogAsync(Translations.EditingUserCancelTitle, Translations.SavedWithoutFunctionAssignment,
                Translations.EditingUserCancelContinue, Translations.EditingUserCancelLater).ConfigureAwait(true);

            if (confirm)
            {
                return;
            }

            await NavigationService.NavigateAsync(assignFunctionWizard.CancelFunctionAssignment(false)).ConfigureAwait(true);
        }

        private async Task ContinueAsync()
        {
            // Enrolled fingers are fetched fresh for the wizard's user. First throws
            // InvalidOperationException if none has a FingerId equal to the selected finger, so
            // the wizard only receives a matching enrolled finger.
            var enrolledFingers = await AccessPropertyClient.GetEnrolledFingersForUserAsync(assignFunctionWizard.AssignFunctionData.UserId).ConfigureAwait(true);
            await NavigationService.NavigateAsync(assignFunctionWizard.AssignFunctions(enrolledFingers
                .First(finger => finger.FingerId == assignFunctionWizard.AssignFunctionData.SelectedFinger))).ConfigureAwait(true);
        }
    }
}
