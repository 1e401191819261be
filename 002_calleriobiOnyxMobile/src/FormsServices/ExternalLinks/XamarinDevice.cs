/*
 * Exposes device facts, screen wake, link opening, haptics, vibration and connectivity through the
 * Xamarin.Forms and Xamarin.Essentials APIs. HapticFeedbackOrVibrate chooses between haptics and
 * vibration by platform and falls back to vibration when haptics throw, so callers get tactile
 * feedback either way.
 */
using System;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Device;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;

namespace callerio.biOnyx.Mobile.FormsServices.ExternalLinks
{
    /// <inheritdoc cref="IRuntimePlatform" />
    /// <summary>
    /// Xamarin.Forms implementation of the Runtime Platform.
    /// </summary>
    public class XamarinDevice : IRuntimePlatform
    {
        /// <inheritdoc cref="IRuntimePlatform.Idiom" />
        public string Idiom => Xamarin.Forms.Device.Idiom.ToString();

        /// <inheritdoc cref="IRuntimePlatform.Platform" />
        public string Platform => Xamarin.Forms.Device.RuntimePlatform;

        /// <inheritdoc cref="IRuntimePlatform.KeepScreenOn" />
        public bool KeepScreenOn
        {
            get => DeviceDisplay.KeepScreenOn;
            set => DeviceDisplay.KeepScreenOn = value;
        }

        /// <inheritdoc cref="IRuntimePlatform.Manufacturer" />
        public string Manufacturer => DeviceInfo.Manufacturer;

        /// <inheritdoc cref="IRuntimePlatform.Version" />
        public Version Version => DeviceInfo.Version;

        /// <inheritdoc cref="IRuntimePlatform.OpenUriAsync(string)" />
        public async Task OpenUriAsync(string uri)
        {
            // The string must form an absolute URI, or the Uri constructor throws
            // UriFormatException.
            await this.OpenUriAsync(new Uri(uri)).ConfigureAwait(true);
        }

        /// <inheritdoc cref="IRuntimePlatform.OpenUriAsync(Uri)" />
        public async Task OpenUriAsync(Uri uri)
        {
            if (string.IsNullOrWhiteSpace(uri.AbsoluteUri))
            {
                throw new ArgumentNullException(nameof(uri));
            }

            await Launcher.OpenAsync(uri).ConfigureAwait(true);
        }

        /// <inheritdoc cref="IRuntimePlatform.HapticFeedbackOrVibrate" />
        public void HapticFeedbackOrVibrate(HapticFeedbackType hapticFeedbackType = HapticFeedbackType.Click, bool alwaysVibrateOnAndroid = true, VibrationType vibrationType = VibrationType.Weak)
        {
            // With the default arguments Android always vibrates instead of using haptics; the
            // platform name must match "Android" exactly, case included.
            if (alwaysVibrateOnAndroid && Xamarin.Forms.Device.RuntimePlatform.Equals("Android", StringComparison.Ordinal))
            {
                this.Vibrate(vibrationType);
                return;
            }

            try
            {
                HapticFeedback.Perform(hapticFeedbackType);
            }
            catch (Exception)
            {
                // Any haptic failure, such as on a device without support, falls back to
                // vibration.
                this.Vibrate(vibrationType);
            }
        }

        /// <inheritdoc cref="IRuntimePlatform.Vibrate" />
        public void Vibrate(VibrationType vibrationType = VibrationType.Weak)
        {
            if (vibrationType == VibrationType.Strong)
            {
                // Strong means a one-second vibration; weak uses the Essentials default duration.
                Vibration.Vibrate(1000);
            }
            else
            {
                Vibration.Vibrate();
            }
        }

        /// <inheritdoc cref="IRuntimePlatform.CancelVibration" />
        public void CancelVibration()
        {
            Vibration.Cancel();
        }

        /// <inheritdoc cref="IRuntimePlatform.IsConnectedToInternet" />
        public bool IsConnectedToInternet()
        {
            // Only full internet access counts; local-only or constrained access returns false.
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }
    }
}
