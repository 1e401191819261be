/*
 * Wraps one user's time-schedule assignment record as a selectable list item. The initial
 * selection is seeded from whether the schedule is already assigned, so a page can compare the
 * current selection with the stored state. The role icon comes from passing the user role through
 * an image converter. Equality and hashing combine selection, record and icon.
 */
using callerio.biOnyx.Mobile.Common.ViewModels;
using callerio.biOnyx.Mobile.Converters;
using callerio.biOnyx.Shared.Models.DTO.TimeSchedule;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace callerio.biOnyx.Mobile.Views.TimeSchedule
{
    public class AssignUserToTimeScheduleDetailViewModel : SelectableViewModel
    {
        public TimeScheduleUserAssignmentDTO TimeScheduleUserAssignment { get; }

        /// <summary>
        /// Recomputed on every read, because GetUserRoleIcon builds a new converter and converts
        /// each time.
        /// </summary>
        public object UserRoleIcon => GetUserRoleIcon();

        public AssignUserToTimeScheduleDetailViewModel(TimeScheduleUserAssignmentDTO timeScheduleUserAssignment)
        {
            TimeScheduleUserAssignment = timeScheduleUserAssignment;
            // An untouched item therefore has a selection equal to its stored flag, which the page
            // treats as unchanged.
            IsSelected = timeScheduleUserAssignment.IsTimeScheduleAssigned;
        }

        private object GetUserRoleIcon()
        {
            UserRoleToImageConverter userRoleToImageConverter = new UserRoleToImageConverter();

            return userRoleToImageConverter.Convert(TimeScheduleUserAssignment.UserRole, default, default, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// IsSelected takes part, so the same record compares unequal once one of the two items has
        /// been toggled.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is AssignUserToTimeScheduleDetailViewModel viewModel &&
                   IsSelected == viewModel.IsSelected &&
                   EqualityComparer<TimeScheduleUserAssignmentDTO>.Default.Equals(TimeScheduleUserAssignment, viewModel.TimeScheduleUserAssignment) &&
                   EqualityComparer<object>.Default.Equals(UserRoleIcon, viewModel.UserRoleIcon);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(IsSelected, TimeScheduleUserAssignment, UserRoleIcon);
        }
    }
}
