using System;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.Device;
using Xamarin.Essentials;

namespace callerio.biOnyx.Mobile.Core.PlatformServices
{
    /// <summary>
    /// Wraps device and OS facilities behind one interface.
    /// </summary>
    public interface IRuntimePlatform
    {
        string Idiom { get; }
        public string Platform { get; }
        /// <summary>
        /// Setting this keeps the display awake, so reset it when the task ends.
        /// </summary>
        bool KeepScreenOn { get; set; }
        string Manufacturer { get; }
        public Version Version { get; }
        Task OpenUriAsync(string uri);
        Task OpenUriAsync(Uri uri);
        void Vibrate(VibrationType vibrationType = VibrationType.normal);
        void CancelVibration();
        /// <summary>
        /// A synchronous check of internet reachability.
        /// </summary>
        bool IsConnectedToInternet();
        /// <summary>
        /// Uses the default haptic feedback if supported and needed, turns to vibration if not supported and needed
        /// </summary>
        /// <param name="hapticFeedbackType"></param>
        /// <param name="alwaysVibrateOnAndroid">Turning off vibration on android is never recommended</param>
        /// <param name="vibrationType">Defines the vibrationsDuration Pattern used when no haptic Feedback available or when explicitly needed e.g. on Android</param>
        void HapticFeedbackOrVibrate(HapticFeedbackType hapticFeedbackType = HapticFeedbackType.Click, bool alwaysVibrateOnAndroid = true,
            VibrationType vibrationType = VibrationType.normal);
    }
}
