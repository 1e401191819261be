/*
 * Holds one onboarding step: a fixed number, title and description, plus completed, available and
 * command state that raise change notifications when the owning list model updates them.
 */
using Prism.Mvvm;
using System;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.Dashboard.FirstSteps
{
    public class StepViewModel : BindableBase
    {
        private bool isAvailable;
        private bool isCompleted;
        private ICommand command;

        public int Number { get; }
        public string Title { get; }
        public string Description { get; }

        public bool IsCompleted
        {
            get => isCompleted;
            set => SetProperty(ref isCompleted, value);
        }

        public bool IsAvailable
        {
            get => isAvailable;
            set => SetProperty(ref isAvailable, value);
        }

        /// <summary>
        /// Null until the owning model assigns it after construction.
        /// </summary>
        public ICommand Command
        {
            get => command;
            set => SetProperty(ref command, value);
        }

        public StepViewModel(
            int number, 
            string title, 
            string description)
        {
            Number = number;
            // Title and description must not be null; the number is not checked.
            Title = title ?? throw new ArgumentNullException(nameof(title));
            Description = description ?? throw new ArgumentNullException(nameof(description));
        }
    }
}
