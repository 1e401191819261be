/*
 * Checks the Translations resources in the invariant culture. Four link keys must each hold an
 * absolute URI. Each value of DeviceTypeEnum and OnboardingDeviceType must have a non-empty string
 * stored under its enum name.
 */
using System;
using System.Globalization;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Shared.Device;
using Xunit;

namespace callerio.biOnyx.Tests.Core
{
    public class TranslationTests
    {
        [Theory]
        [InlineData(nameof(Translations.LocalModeFurtherInfoUrl))]
        [InlineData(nameof(Translations.ComfortModeFurtherInfoUrl))]
        [InlineData(nameof(Translations.SmartLivingFurtherInfoUrl))]
        [InlineData(nameof(Translations.CallerioSupportUrl))]
        public void LinkKeysHoldLinks(string key)
        {
            Assert.True(Uri.TryCreate(Translations.ResourceManager.GetString(key, CultureInfo.InvariantCulture), UriKind.Absolute, out _));
        }

        [Fact]
        public void EveryDeviceTypeHasAName()
        {
            foreach (DeviceTypeEnum deviceType in Enum.GetValues(typeof(DeviceTypeEnum)))
            {
                // The enum name is passed as the failure message, so a missing entry reports its
                // own key.
                Assert.False(string.IsNullOrEmpty(Translations.ResourceManager.GetString(deviceType.ToString(), CultureInfo.InvariantCulture)), deviceType.ToString());
            }

            foreach (OnboardingDeviceType onboardingType in Enum.GetValues(typeof(OnboardingDeviceType)))
            {
                Assert.False(string.IsNullOrEmpty(Translations.ResourceManager.GetString(onboardingType.ToString(), CultureInfo.InvariantCulture)), onboardingType.ToString());
            }
        }
    }
}
