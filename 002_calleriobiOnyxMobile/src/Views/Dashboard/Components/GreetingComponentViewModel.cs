/*
 * Builds a time-of-day greeting for the current user from a localized format string.
 * GenerateGreeting picks the morning, evening or day text by the hour from the injected date
 * provider and inserts the user's display name. Greeting calls it on every read, but a change for
 * Greeting is raised only when CurrentUser is set.
 */
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Shared.DateProvider;
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Mvvm;
using System;

namespace callerio.biOnyx.Mobile.Views.Dashboard.Components
{
    public class GreetingComponentViewModel : BindableBase
    {
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;
        private UserDTO currentUser;

        public UserDTO CurrentUser
        {
            get => currentUser;
            set
            {
                SetProperty(ref currentUser, value);
                RaisePropertyChanged(nameof(Greeting));
            }
        }

        public string Greeting => GenerateGreeting();

        public GreetingComponentViewModel(ICurrentDateTimeProvider currentDateTimeProvider)
        {
            this.currentDateTimeProvider = currentDateTimeProvider ?? throw new ArgumentNullException(nameof(currentDateTimeProvider));
        }

        public string GenerateGreeting()
        {
            DateTime dateTime = currentDateTimeProvider.CurrentDateTime;
            string greeting = Translations.DayGreeting;

            // Hours 3 to 8 give the morning text, 17 to 23 the evening text, and every other hour
            // (0 to 2 and 9 to 16) keeps the day text; at 14:00 the hour 14 matches no case, so
            // the day greeting is used.
            switch (dateTime.Hour)
            {
                case >= MorningThreshold and < DayThreshold:
                    greeting = Translations.MorningGreeting;
                    break;
                case >= EveningThreshold and < NightThreshold:
                    greeting = Translations.EveningGreeting;
                    break;
            }

            // With no user the argument is null, which string.Format writes as empty text.
            return string.Format(greeting, CurrentUser?.DisplayName);
        }

        public const int MorningThreshold = 3;
        public const int DayThreshold = 9;
        public const int EveningThreshold = 17;
        /// <summary>
        /// An hour never exceeds 23, so this bound makes the evening range run until midnight.
        /// </summary>
        public const int NightThreshold = 24;
    }
}
