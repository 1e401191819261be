/*
 * Drives the fingerprint enrollment screen. As device notifications arrive, the wizard calls one
 * of the Show methods, and each one first resets the visibility flags and then sets the title,
 * text, image or animation for that step. Each Done step stores a snapshot made by Clone in
 * lastValidState, which ShowLastValidState and the retry warnings read back. The shown percentage
 * comes from Area and is kept as a running maximum in OldMaxPercentage on the wizard, so every
 * instance built on the same wizard shares that value. An actual change of EnrollmentState
 * notifies the dependent properties and invokes the optional callback.
 */
using System;
using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard;
using callerio.biOnyx.Shared.Models.IoT.Messages.Enrollment;
using Prism.Mvvm;

namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.FingerPrintEnrollment
{
    public class EnrollmentStateViewModel : BindableBase
    {
        /// <summary>
        /// Takes no arguments and is invoked only after EnrollmentState really changes value.
        /// </summary>
        public delegate void EnrollmentStateChangedCallback();
        /// <summary>
        /// Assigned only by the two-argument constructor; its OldMaxPercentage is both read and
        /// written by the EnrollmentStatePercentage getter.
        /// </summary>
        private readonly IEnrollFingerprintWizard enrollFingerprintWizard;
        private bool showProcentage;
        private bool showFingerprinExtended;
        private bool displayError;
        private bool showNext;
        private SatellitePattern pattern;
        private string image;
        private string lottieJsonPath;
        private string title;
        private string titleLottie;
        private string text;
        private int? area;
        private NotifyEnrollmentState enrollmentState;
        /// <summary>
        /// Snapshot taken at construction and on each Done state; it is the source for restoring
        /// the screen after a retry or an error.
        /// </summary>
        private EnrollmentStateViewModel lastValidState;
        private readonly EnrollmentStateChangedCallback enrollmentStateChangedCallback;

        public bool ShowFingerprinExtended
        {
            get => showFingerprinExtended;
            set => SetProperty(ref showFingerprinExtended, value);
        }

        public bool ShowPercentage
        {
            get => showProcentage;
            set => SetProperty(ref showProcentage, value);
        }
        
        public bool DisplayError
        {
            get => displayError;
            set => SetProperty(ref displayError, value);
        }

        public bool ShowNext
        {
            get => showNext;
            set => SetProperty(ref showNext, value);
        }

        public string Image 
        { 
            get => image; 
            private set => SetProperty(ref image, value); 
        }

        public string LottieJsonPath 
        { 
            get => lottieJsonPath; 
            private set => SetProperty(ref lottieJsonPath, value); 
        }
        
        public string Title 
        { 
            get => title; 
            private set => SetProperty(ref title, value); 
        }
        
        public string TitleLottie 
        { 
            get => titleLottie; 
            private set => SetProperty(ref titleLottie, value); 
        }
        
        public string Text 
        {
            get => text;
            private set => SetProperty(ref text, value);
        }

        public SatellitePattern Pattern { get => pattern; set => SetProperty(ref pattern, value); }

        public int? Area 
        { 
            get => area; 
            set 
            {
                // The percentage is renotified only for a non-null area; setting Area to null
                // stores it without notifying the percentage.
                if (SetProperty(ref area, value) && value.HasValue)
                {
                    RaisePropertyChanged(nameof(EnrollmentStatePercentage));
                }
            } 
        }

        /// <summary>
        /// The getter has side effects on the wizard. For example, Area 150 gives 75, which raises
        /// OldMaxPercentage from 60 to 75 and returns "75%". Area 210 gives 105, shown as "99%". A
        /// later Area 100 gives 50, which leaves the maximum at 105 and still shows "99%".
        /// CalculateTemplate resets the maximum to 0 and returns "100%".
        /// </summary>
        public string EnrollmentStatePercentage 
        {
            get
            {
                if (EnrollmentState == NotifyEnrollmentState.CalculateTemplate)
                {
                    enrollFingerprintWizard.OldMaxPercentage = 0;
                    return "100%";
                }
                // Integer division halves the area, so 41 becomes 20; a null area yields 0 and so
                // can never lower the stored maximum.
                var areaPercent = Area.HasValue ? Area.Value / 2 : 0;
                if (areaPercent > enrollFingerprintWizard.OldMaxPercentage)
                {
                    enrollFingerprintWizard.OldMaxPercentage = areaPercent;
                }
                // Capping at 99 keeps "100%" reserved for the CalculateTemplate branch.
                return $"{Math.Min(enrollFingerprintWizard.OldMaxPercentage, 99).ToString()}%";
            }
        }

        public NotifyEnrollmentState EnrollmentState 
        { 
            get => enrollmentState; 
            set 
            {
                // SetProperty returns false for an unchanged value, so calling
                // ShowFingerprintState twice with WaitForFinger invokes the callback once.
                if (SetProperty(ref enrollmentState, value))
                {
                    RaisePropertyChanged(nameof(ShowStateTitleInYellow));
                    RaisePropertyChanged(nameof(EnrollmentStatePercentage));
                    enrollmentStateChangedCallback?.Invoke();
                }
            }
        }

        /// <summary>
        /// Derived value with no field of its own; views learn of changes through the notification
        /// raised in the EnrollmentState setter.
        /// </summary>
        public bool ShowStateTitleInYellow => EnrollmentState == NotifyEnrollmentState.LiftFinger || EnrollmentState == NotifyEnrollmentState.Done;

        /// <summary>
        /// Has no wizard or callback, so state changes on this instance invoke nothing.
        /// </summary>
        public EnrollmentStateViewModel()
        {
            Image = "fingerprint_0";
            Title = Translations.FingerEnrollmentWaitTitle;
            Text = string.Empty;
            DisplayError = false;
            ShowNext = false;
            ShowFingerprinExtended = false;
            ShowPercentage = true;
            // Cloning last makes the initial snapshot hold the wait title and "fingerprint_0", so
            // a retry before any Done has an image to restore.
            lastValidState = Clone();
        }

        public EnrollmentStateViewModel(IEnrollFingerprintWizard enrollFingerprintWizard, EnrollmentStateChangedCallback enrollmentStateChangedCallback = null)
        {
            this.enrollFingerprintWizard = enrollFingerprintWizard;
            Image = "fingerprint_0";
            Title = Translations.FingerEnrollmentWaitTitle;
            Text = string.Empty;
            DisplayError = false;
            ShowNext = false;
            ShowFingerprinExtended = false;
            ShowPercentage = true;
            lastValidState = Clone();
            this.enrollmentStateChangedCallback = enrollmentStateChangedCallback;
        }

        /// <summary>
        /// Used by Clone to build a snapshot; it leaves the wizard, callback and lastValidState
        /// unset, and Clone's object initializer sets EnrollmentState and ShowNext after it runs.
        /// </summary>
        public EnrollmentStateViewModel(string image, string lottieJsonPath, string title, string text, SatellitePattern pattern, bool displayError, bool showFingerprinExtended, int? area)
        {
            this.LottieJsonPath = lottieJsonPath;
            this.Image = image;
            this.Title = title;
            this.Text = text;
            this.Pattern = pattern;
            this.DisplayError = displayError;
            this.ShowFingerprinExtended = showFingerprinExtended;
            this.ShowPercentage = true;
            this.Area = area;
            this.EnrollmentState = enrollmentState;
        }

        /// <summary>
        /// Flags are reset and EnrollmentState is set before the switch, so the callback runs while
        /// the previous title is still showing. States other than the three handled here keep the
        /// previous Title and Text. Area is updated only on Done.
        /// </summary>
        public void ShowFingerprintState(NotifyEnrollmentState enrollmentState, int templateCount, int? area = default)
        {
            ShowFingerprinExtended = false;
            ShowPercentage = true;
            EnrollmentState = enrollmentState;
            LottieJsonPath = null;
            ShowNext = false;

            switch (enrollmentState)
            {
                case NotifyEnrollmentState.WaitForFinger:
                    Title = Translations.FingerEnrollmentWaitTitle;
                    Text = string.Empty;
                    break;
                case NotifyEnrollmentState.Acquire:
                    Title = Translations.FingerEnrollmentAcquireTitle;
                    Text = string.Empty;
                    break;

                case NotifyEnrollmentState.Done:
                    SetTitleLottie();
                    Text = string.Empty;
                    // The image name follows the template count, for example 3 gives
                    // "fingerprint_3".
                    Image = $"fingerprint_{templateCount}";
                    Area = area;
                    DisplayError = false;
                    // Saved after every Done field is set, so the snapshot holds the new image and
                    // area.
                    SaveCurrentState();
                    break;
            }
        }

        /// <summary>
        /// Hides the percentage and shows the move animation with a Next button, for the point
        /// where the central image is complete.
        /// </summary>
        public void ShowCentralImageFinished(NotifyEnrollmentState enrollmentState, int? area = default)
        {
            EnrollmentState = enrollmentState;
            ShowFingerprinExtended = false;
            ShowPercentage = false;
            Title = Translations.MoveFinger;
            Text = Translations.MoveFingerMultipleTimes;
            Image = null;
            LottieJsonPath = LottiePaths.Move;
            Area = area;
            DisplayError = false;
            ShowNext = true;

            // SetProperty raises only on a change, so this extra notification refreshes the
            // animation even when the path was already LottiePaths.Move.
            RaisePropertyChanged(nameof(LottieJsonPath));
        }

        /// <summary>
        /// Same flow as ShowFingerprintState, but with the extended fingerprint view, which on Done
        /// stores the satellite pattern instead of a numbered image.
        /// </summary>
        public void ShowExtendedFingerprintState(NotifyEnrollmentState enrollmentState, SatellitePattern pattern, int? area = default)
        {
            DisplayError = false;
            ShowNext = false;
            ShowFingerprinExtended = true;
            ShowPercentage = true;
            EnrollmentState = enrollmentState;
            LottieJsonPath = null;

            switch (enrollmentState)
            {
                case NotifyEnrollmentState.WaitForFinger:
                    Title = Translations.FingerEnrollmentWaitTitle;
                    Text = string.Empty;
                    break;
                case NotifyEnrollmentState.Acquire:
                    Title = Translations.FingerEnrollmentAcquireTitle;
                    Text = string.Empty;
                    break;

                case NotifyEnrollmentState.Done:
                    SetTitleLottie();
                    Text = string.Empty;
                    Pattern = pattern;
                    Area = area;
                    // The snapshot is taken before the image reset below, so it keeps the image
                    // shown before this call, while the live view shows "fingerprint_0".
                    SaveCurrentState();
                    break;
            }

            Image = "fingerprint_0";
        }

        /// <summary>
        /// Defaults are set first and each case overrides them. A result not listed keeps the
        /// previous title, text and image but still shows the error with the extended view and
        /// percentage.
        /// </summary>
        public void ShowWarningState(ExtractionResult result)
        {
            DisplayError = true;
            ShowPercentage = true;
            ShowFingerprinExtended = true;
            ShowNext = false;
            LottieJsonPath = null;

            switch (result)
            {
                case ExtractionResult.Moisture:
                    Title = Translations.PlaceFingerUpside;
                    Text = Translations.PlaceFingerUpsideDetail;
                    LottieJsonPath = LottiePaths.Up;
                    Image = "enroll_finger";
                    ShowFingerprinExtended = false;
                    ShowPercentage = false;
                    DisplayError = true;
                    break;
                case ExtractionResult.Coverage:
                    Title = Translations.EnrollmentSensorTooDirty;
                    Text = Translations.EnrollmentCleanupSensor;
                    Image = "sensor_too_dirty";
                    ShowFingerprinExtended = false;
                    ShowPercentage = false;
                    break;
                case ExtractionResult.FingerprintTooSmall:
                    Title = Translations.EnrollmentFingerTooSmall;
                    Text = Translations.EnrollmentFingerTooSmallGuide;
                    Image = "finger_too_small";
                    ShowFingerprinExtended = false;
                    ShowPercentage = false;
                    break;
                case ExtractionResult.TooCold:
                    Title = Translations.EnrollmentFingerTooCold;
                    Text = Translations.EnrollmentFingerTooColdGuide;
                    Image = "finger_too_cold";
                    ShowFingerprinExtended = false;
                    ShowPercentage = false;
                    break;
                case ExtractionResult.TooWet:
                    Title = Translations.EnrollmentFingerTooWet;
                    Text = Translations.EnrollmentFingerTooWetGuide;
                    Image = "finger_too_wet";
                    ShowFingerprinExtended = false;
                    ShowPercentage = false;
                    break;
                // Treated as a plain retry: the error flag is cleared and the image from the last
                // Done snapshot is restored, while the percentage and extended view stay visible
                // and EnrollmentState is left unchanged.
                case ExtractionResult.Detection:
                case ExtractionResult.FastShutter:
                    Title = Translations.FingerEnrollmentRetry;
                    Text = string.Empty;
                    Image = lastValidState.Image;
                    DisplayError = false;
                    break;
            }
        }

        /// <summary>
        /// Title is cleared first and SetTitleLottie may then set a fallback text title. The
        /// LiftFinger state makes ShowStateTitleInYellow true.
        /// </summary>
        public void ShowLiftFingerState()
        {
            ShowFingerprinExtended = false;
            ShowPercentage = true;
            DisplayError = false;
            ShowNext = false;
            Title = string.Empty;
            SetTitleLottie();
            Text = string.Empty;
            Image = "fingerprint_0";
            EnrollmentState = NotifyEnrollmentState.LiftFinger;
            LottieJsonPath = null;
        }

        /// <summary>
        /// Restores the visual fields from the snapshot but forces the percentage on and clears the
        /// error and Next flags rather than copying them. EnrollmentState is set last, so the
        /// callback runs after the other fields are restored.
        /// </summary>
        public void ShowLastValidState()
        {
            DisplayError = false;
            ShowNext = false;
            Image = lastValidState.Image;
            LottieJsonPath = lastValidState.LottieJsonPath;
            Title = lastValidState.Title;
            Text = lastValidState.Text;
            ShowFingerprinExtended = lastValidState.ShowFingerprinExtended;
            ShowPercentage = true;
            Pattern = lastValidState.Pattern;
            Area = lastValidState.Area;
            EnrollmentState = lastValidState.EnrollmentState;
        }

        /// <summary>
        /// Equality looks only at Image, Title and Text, so instances that differ in flags,
        /// pattern, area or state compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var vm = obj as EnrollmentStateViewModel;
            return vm != null &&
                   Image == vm.Image &&
                   Title == vm.Title &&
                   Text == vm.Text;
        }

        public override int GetHashCode()
        {
            // Uses the same three fields as Equals, so instances that compare equal get the same
            // hash.
            return HashCode.Combine(Image, Title, Text);
        }

        private void SaveCurrentState()
        {
            lastValidState = Clone();
        }

        /// <summary>
        /// The copy has no lastValidState of its own and no callback, so setting EnrollmentState in
        /// the initializer invokes nothing.
        /// </summary>
        private EnrollmentStateViewModel Clone()
        {
            return new EnrollmentStateViewModel(Image, LottieJsonPath, Title, Text, Pattern, DisplayError, ShowFingerprinExtended, Area)
            {
                EnrollmentState = EnrollmentState,
                ShowNext = ShowNext
            };
        }

        /// <summary>
        /// When the localized animation path is null or empty, the text title for a finished step
        /// is shown; otherwise the title is cleared so that only the animation appears.
        /// </summary>
        private void SetTitleLottie()
        {
            TitleLottie = LottiePaths.LanguageLotties.Anheben;
            if (string.IsNullOrEmpty(TitleLottie))
            {
                Title = Translations.FingerEnrollmentStepDoneTitle;
            }
            else
            {
                Title = string.Empty;
            }
        }
    }
}
