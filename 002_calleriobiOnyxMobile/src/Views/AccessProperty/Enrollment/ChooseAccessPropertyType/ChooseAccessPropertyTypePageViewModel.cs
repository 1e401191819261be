/*
 * Lets the user pick an access property type as one step of an enrollment wizard. Initialize
 * builds the list of choices and a fresh selection component, then watches that component's
 * selection so the forward command re-checks whether it may run. Going forward hands the chosen
 * type to the wizard and navigates to whatever it returns, and going back simply pops the page.
 * OnNavigatedFrom detaches the selection handler and expects Initialize to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.ViewModels;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard.Metadata;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.ChooseAccessPropertyType
{
    public class ChooseAccessPropertyTypePageViewModel : WizardStepPageViewModel, IInitialize
    {
        private readonly IServiceClientProvider<IEnrollAccessPropertyWizard> enrollAccessPropertyWizardProvider;

        private IList<AccessPropertyTypeViewModel> accessPropertyTypes;
        private SelectedItemComponentViewModel<AccessPropertyTypeViewModel> selectedItemComponentViewModel;

        /// <summary>
        /// Reads ServiceClient from the provider on every access instead of caching it.
        /// </summary>
        private IEnrollAccessPropertyWizard EnrollAccessPropertyWizard
        {
            get { return enrollAccessPropertyWizardProvider.ServiceClient; }
        }

        public SelectedItemComponentViewModel<AccessPropertyTypeViewModel> SelectedItemComponentViewModel
        {
            get => selectedItemComponentViewModel;
            set => SetProperty(ref selectedItemComponentViewModel, value);
        }

        public IList<AccessPropertyTypeViewModel> AccessPropertyTypes
        {
            get => accessPropertyTypes;
            set => SetProperty(ref accessPropertyTypes, value);
        }

        public ChooseAccessPropertyTypePageViewModel(IServiceClientProvider<IEnrollAccessPropertyWizard> enrollAccessPropertyWizardProvider,
            IBaseServices baseServices) : base(baseServices)
        {
            this.enrollAccessPropertyWizardProvider = enrollAccessPropertyWizardProvider ?? throw new ArgumentNullException(nameof(enrollAccessPropertyWizardProvider));
        }

        public void Initialize(INavigationParameters parameters)
        {
            LoadTypes();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // No null check here, because SelectedItemComponentViewModel is only assigned in
            // LoadTypes, which Initialize calls.
            SelectedItemComponentViewModel.SelectedItemChanged -= OnSelectedItemChanged;
        }

        internal override bool CanGoForward(object payload)
        {
            // The null-conditional makes this false both before loading and while nothing is
            // selected.
            return SelectedItemComponentViewModel?.SelectedItem != null;
        }

        internal override async Task GoBackwardsAsync(object payload)
        {
            await NavigationService
                .GoBackAsync()
                .ConfigureAwait(true);
        }

        internal override async Task GoForwardAsync(object payload)
        {
            // SelectedItem is dereferenced without a check, on the assumption that CanGoForward
            // has already required it to be non-null.
            var result = EnrollAccessPropertyWizard.CompleteChooseAccessPropertyTypeStep(new ChooseAccessPropertyTypeResult(SelectedItemComponentViewModel
                .SelectedItem
                .AccessPropertyType));
            await NavigationService
                .NavigateAsync(result)
                .ConfigureAwait(true);
        }

        private void LoadTypes()
        {
            // A new component on each load means no earlier selection survives.
            SelectedItemComponentViewModel = new SelectedItemComponentViewModel<AccessPropertyTypeViewModel>();

            // Enum.GetValues orders the members by their underlying values, and every member
            // except Unknown becomes one choice.
            AccessPropertyTypes = Enum.GetValues(typeof(AccessPropertyTypeEnum))
                .OfType<AccessPropertyTypeEnum>()
                .Except(new[] { AccessPropertyTypeEnum.Unknown })
                .Select(type =>
                {
                    return new AccessPropertyTypeViewModel(type);
                })
                .ToList();

            // Refreshes the forward command once before any selection event fires, so it starts
            // out disabled.
            OnSelectedItemChanged(SelectedItemComponentViewModel, null);

            // The handler is attached only after that first refresh.
            SelectedItemComponentViewModel.SelectedItemChanged += OnSelectedItemChanged;
        }

        private void OnSelectedItemChanged(object sender, AccessPropertyTypeViewModel selectedViewModel)
        {
            // Makes the forward command evaluate CanGoForward again.
            StepForwardCommand.RaiseCanExecuteChanged();
        }
    }
}
