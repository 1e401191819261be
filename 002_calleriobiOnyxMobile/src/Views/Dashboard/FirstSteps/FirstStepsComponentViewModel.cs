/*
 * Drives a four-step onboarding checklist on the dashboard and keeps its progress in a first-steps
 * service. Load rebuilds the step list, hides it when the service reports the steps completed or
 * skipped, and otherwise marks steps completed and available from the last completed step and
 * gives each one a command. Completing a step unlocks the next one and saves progress; completing
 * the last step, or skipping, sets FirstStepsDone and saves that too. Step numbers must start at 1
 * and follow list order, because the list position of the next step is derived from a step number.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Core.FirstSteps;
using callerio.biOnyx.Mobile.Core.Localization;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.Dashboard.FirstSteps
{
    public class FirstStepsComponentViewModel : BindableBase, ICommandExecutionContext
    {
        private IEnumerable<StepViewModel> firstSteps;
        private bool firstStepsDone;
        private int currentStep;

        private IFirstStepsService FirstStepsService { get; }

        public IEnumerable<StepViewModel> FirstSteps
        {
            get => firstSteps;
            set => SetProperty(ref firstSteps, value);
        }

        public ICommand SkipFirstStepsCommand { get; set; }

        public bool FirstStepsDone
        {
            get => firstStepsDone;
            private set => SetProperty(ref firstStepsDone, value);
        }

        /// <summary>
        /// Holds the number of the last completed step, which, read as a zero-based list position,
        /// also points at the next step.
        /// </summary>
        public int CurrentStepIndex
        {
            get => currentStep;
            set => SetProperty(ref currentStep, value);
        }

        public FirstStepsComponentViewModel(IFirstStepsService firstStepService)
        {
            FirstStepsService = firstStepService ?? throw new ArgumentNullException(nameof(firstStepService));

            SkipFirstStepsCommand = this.CreateCommand(async () =>
            {
                // Skipping hides the list and is saved through the service, so Load keeps it hidden.
                FirstStepsDone = true;
                await FirstStepsService.SetSkippedAsync(true).ConfigureAwait(true);
            });
        }

        public void Load()
        {
            FirstSteps = new List<StepViewModel>()
            {
                new StepViewModel(1, Translations.AddDevice, Translations.AddDeviceDescription),
                new StepViewModel(2, Translations.AddAccessPoint, Translations.AddAccessPointDescription),
                new StepViewModel(3, Translations.AddGroup, Translations.AddGroupDescription),
                new StepViewModel(4, Translations.AddUser, Translations.AddUserDescription)
            };

            FirstStepsDone = FirstStepsService.HasCompleted() || FirstStepsService.HasSkipped();

            if (!FirstStepsDone)
            {
                // With a stored value of 2, steps 1 and 2 become completed, step 3 available and
                // step 4 locked; commands are attached only on this path, so a finished list has
                // none.
                CurrentStepIndex = FirstStepsService.LastCompletedStep();

                foreach (var item in FirstSteps)
                {
                    item.IsCompleted = item.Number <= CurrentStepIndex;
                    item.IsAvailable = item.Number <= CurrentStepIndex + 1;
                    // The command parameter must be a StepViewModel, since the cast throws for any
                    // other type.
                    item.Command = this.CreateCommand(
                        async (object o) => await OnStepCompletedAsync((StepViewModel)o).ConfigureAwait(true));
                }
            }
        }

        private async System.Threading.Tasks.Task OnStepCompletedAsync(StepViewModel step)
        {
            step.IsCompleted = true;

            //make next step available
            int nextStep = step.Number + 1;
            // Only steps before the last one have a successor to unlock.
            if (nextStep <= FirstSteps.Last().Number)
            {
                // For step 2 this gives 2, and list position 2 holds step 3, which becomes
                // available; 2 is then saved as the last completed step.
                CurrentStepIndex = nextStep - 1;
                FirstSteps.ElementAt(CurrentStepIndex).IsAvailable = true;
                await FirstStepsService.SetLastCompletedStepAsync(CurrentStepIndex).ConfigureAwait(true);
            }

            // Finishing step 4 gives 5, which marks the whole list done and saves completion; the
            // last completed step is not updated on this path.
            if (nextStep > FirstSteps.Last().Number)
            {
                //all steps completed 
                FirstStepsDone = true;
                await FirstStepsService.SetHasCompletedAsync(true).ConfigureAwait(true);
            }
        }
    }
}
