/*
 * Links the LeftHand and RightHand subviews to one signed finger value: positive means a
 * right-hand finger, negative a left-hand finger numbered by its absolute value, and zero means
 * none. SelectedFinger, RightSelectedFinger and LeftSelectedFinger all go through
 * UpdateFingerSelection, which keeps them consistent with each other. EnrolledFingers is split by
 * sign into two positive lists that are handed to the hand views.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using callerio.biOnyx.Shared.Models.DTO.AccessProperty;

namespace callerio.biOnyx.Mobile.Controls.FingerSelection
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FingerSelectionComponent : StackLayout
    {
        /// <summary>
        /// The change callback unboxes newValue as int, which relies on FingerIdentifier having int
        /// as its underlying type.
        /// </summary>
        public static readonly BindableProperty SelectedFingerProperty =
            BindableProperty.Create(
                nameof(SelectedFinger),
                typeof(FingerIdentifier),
                typeof(FingerSelectionComponent),
                FingerIdentifier.None,
                BindingMode.TwoWay,
                validateValue: null,
                defaultValueCreator: null,
                propertyChanged: OnSelectedFingerChanged);

        /// <summary>
        /// Only assigning a new list refreshes the hands; adding to or removing from the existing
        /// list does not.
        /// </summary>
        public static readonly BindableProperty EnrolledFingersProperty =
            BindableProperty.Create(
                nameof(EnrolledFingers),
                typeof(IList<FingerIdentifier>),
                typeof(FingerSelectionComponent),
                null,
                BindingMode.TwoWay,
                validateValue: null,
                defaultValueCreator: null,
                propertyChanged: OnEnrolledFingersChanged);

        /// <summary>
        /// Unsigned finger numbers per hand; after UpdateFingerSelection at most one of the two is
        /// nonzero.
        /// </summary>
        private int rightSelectedFinger;
        private int leftSelectedFinger;

        public IList<FingerIdentifier> EnrolledFingers
        {
            get => (IList<FingerIdentifier>)GetValue(EnrolledFingersProperty);
            set => SetValue(EnrolledFingersProperty, value);
        }

        public FingerIdentifier SelectedFinger
        {
            get => (FingerIdentifier)GetValue(SelectedFingerProperty);
            set => SetValue(SelectedFingerProperty, value);
        }

        static void OnSelectedFingerChanged(BindableObject bindable, object oldValue, object newValue)
            => ((FingerSelectionComponent)bindable).UpdateFingerSelection((int)newValue);

        static void OnEnrolledFingersChanged(BindableObject bindable, object oldValue, object newValue)
            => ((FingerSelectionComponent)bindable).UpdateEnrolledFingers();

        /// <summary>
        /// Zero counts as left, so an enrolled value of 0 ends up in the left list as 0.
        /// </summary>
        static bool IsOnRightHand(FingerIdentifier enrolledFinger) => (int)enrolledFinger > 0;

        public int RightSelectedFinger
        {
            get => rightSelectedFinger;
            set
            {
                if (rightSelectedFinger != value)
                {
                    UpdateFingerSelection(value);
                }
            }
        }

        public int LeftSelectedFinger
        {
            get => leftSelectedFinger;
            set
            {
                if (leftSelectedFinger != value)
                {
                    // Negated because left-hand fingers are negative: setting 2 here calls
                    // UpdateFingerSelection(-2), giving leftSelectedFinger 2, rightSelectedFinger
                    // 0 and SelectedFinger (FingerIdentifier)(-2).
                    UpdateFingerSelection(-value);
                }
            }
        }

        public FingerSelectionComponent()
        {
            InitializeComponent();
        }

        private void UpdateEnrolledFingers()
        {
            // With a null list the hand views keep whatever lists they had before.
            if (EnrolledFingers == null)
            {
                return;
            }

            List<int> leftFingers = new List<int>();
            List<int> rightFingers = new List<int>();

            foreach (FingerIdentifier enrolledFinger in EnrolledFingers)
            {
                if (IsOnRightHand(enrolledFinger))
                {
                    rightFingers.Add((int)enrolledFinger);
                }
                else
                {
                    // Stored as a positive number because the left hand view uses the same
                    // numbering as the right.
                    leftFingers.Add(System.Math.Abs((int)enrolledFinger));
                }
            }

            LeftHand.EnrolledFingers = leftFingers;
            RightHand.EnrolledFingers = rightFingers;
        }

        private void UpdateFingerSelection(int fingerSelection)
        {
            // Both hands are cleared first, so selecting on one hand deselects the other, and 0
            // clears both.
            leftSelectedFinger = 0;
            rightSelectedFinger = 0;

            switch (fingerSelection)
            {
                case int selection when selection > 0:
                    rightSelectedFinger = selection;
                    break;
                case int selection when selection < 0:
                    leftSelectedFinger = -selection;
                    break;
            }

            OnPropertyChanged(nameof(LeftSelectedFinger));
            OnPropertyChanged(nameof(RightSelectedFinger));
            // When the value differs, this re-enters OnSelectedFingerChanged and runs this method
            // again with the same number; that second assignment is equal, so no further change is
            // raised and the chain stops.
            SelectedFinger = (FingerIdentifier)fingerSelection;
        }
    }
}
