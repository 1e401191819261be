/*
 * Bindable view models for one user's access properties. UserAccessPropertiesViewModel pairs a
 * left and a right entry, and each UserAccessPropertyViewModel holds an enrollment count and an
 * access property type that raise change notifications when set.
 */
using System;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.ChooseAccessPropertyType;
using Prism.Mvvm;

namespace callerio.biOnyx.Mobile.Views.Users.UserDetail
{
    public class UserAccessPropertiesViewModel
    {
        public UserAccessPropertyViewModel LeftAccessProperty { get; set; }
        public UserAccessPropertyViewModel RightAccessProperty { get; set; }
    }

    public class UserAccessPropertyViewModel : BindableBase
    {
        private int enrollmentCount;
        private AccessPropertyTypeViewModel accessPropertyType;

        public int EnrollmentCount
        {
            get => enrollmentCount;
            set => SetProperty<int>(ref enrollmentCount, value);
        }

        public AccessPropertyTypeViewModel AccessPropertyType
        {
            get => accessPropertyType;
            set => SetProperty<AccessPropertyTypeViewModel>(ref accessPropertyType, value);
        }

        public UserAccessPropertyViewModel(int enrollmentCount, AccessPropertyTypeViewModel accessPropertyTypeViewModel)
        {
            EnrollmentCount = enrollmentCount;
            // The type is required; a null argument throws ArgumentNullException after
            // EnrollmentCount has already been set.
            AccessPropertyType = accessPropertyTypeViewModel ?? throw new ArgumentNullException(nameof(accessPropertyTypeViewModel));
        }
    }
}
