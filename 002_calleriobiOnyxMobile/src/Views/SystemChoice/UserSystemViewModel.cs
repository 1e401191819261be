/*
 * Wraps one user-system record and exposes display text built on each read from its role, owner,
 * dates and locations. Running ChooseSystemCommand raises SystemChosen with the record's system
 * id, so whoever subscribes decides what choosing does. IsEditing and IsDisabled raise change
 * notification; the derived strings do not, so they reflect the record only when read.
 */
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Shared.Models.DTO.Location;
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Mvvm;
using System;
using System.Linq;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.SystemChoice
{
    public class UserSystemViewModel : BindableBase, ICommandExecutionContext
    {
        /// <summary>
        /// Two-digit day, month and year separated by dots, shared by both role time lines.
        /// </summary>
        private const string TimeFormat = "dd.MM.yy";
        private bool isEditing;
        private bool isDisabled;

        public event EventHandler<SystemChoiceEventArgs> SystemChosen;

        public UserSystemDTO UserSystem { get; }
        public string LocationName => GetDefaultLocationName();
        public string SystemOwnerInfo => GetSystemOwnerInfo();
        public string TimeInfo => GetTimeInfo();

        public bool IsEditing
        {
            get { return isEditing; }
            set { SetProperty(ref isEditing, value); }
        }

        public bool IsDisabled
        {
            get { return isDisabled; }
            set { SetProperty(ref isDisabled, value); }
        }

        public ICommand ChooseSystemCommand { get; }


        public UserSystemViewModel(UserSystemDTO userSystem)
        {
            // The null check lets every derived getter dereference UserSystem without further
            // checks.
            UserSystem = userSystem ?? throw new ArgumentNullException(nameof(userSystem));

            ChooseSystemCommand = this.CreateCommand(OnChooseSystem);
        }


        public void OnChooseSystem()
        {
            // With no subscribers the choice is silently dropped.
            SystemChosen?.Invoke(this, new SystemChoiceEventArgs() { SystemId = UserSystem.SystemId });
        }

        private string GetTimeInfo()
        {
            switch (UserSystem.UserRole)
            {
                case UserRole.Callerio:
                    return string.Format(Translations.CallerioPartnerTimeInfo, UserSystem.Created.ToString(TimeFormat),
                        CalculateDaysToExpiration());
                case UserRole.Admin:
                    return string.Format(Translations.AdminTimeInfo, UserSystem.Created.ToString(TimeFormat));
            }

            // Roles other than Callerio and Admin get no time line.
            return string.Empty;
        }

        private double CalculateDaysToExpiration()
        {
            if (UserSystem.Expires == null)
            {
                return 0;
            }

            // Ceiling rounds partial days up: 1.2 days left shows 2, and 3.5 days past shows -3. A
            // missing expiry returns 0, the same value as expiring today.
            return Math.Ceiling((UserSystem.Expires.Value - DateTime.Now).TotalDays);
        }

        private string GetSystemOwnerInfo()
        {
            if (UserSystem.UserRole == UserRole.SystemMaster)
            {
                return Translations.MySystem;
            }

            // Owner is read for every role except SystemMaster.
            return string.Format(Translations.SystemOf, UserSystem.Owner.Name);
        }

        private string GetDefaultLocationName()
        {
            // Yields the first location's name, or null when there are no locations.
            return UserSystem.Locations.Select(location => location.Name).FirstOrDefault();
        }
    }
}
