/*
 * Checks both ways a wizard step result is built: with only a target page, whose parameters still
 * take new entries, and with a parameter collection of its own.
 */
using callerio.biOnyx.Mobile.Common.Wizard;
using Prism.Navigation;
using Xunit;

namespace callerio.biOnyx.Tests.Mobile
{
    public class WizardNavigationResultTests
    {
        [Fact]
        public void StepResultCarriesItsTargetAndTakesFurtherParameters()
        {
            var withoutParameters = new WizardNavigationResult("AvailableNetworksPage");
            withoutParameters.Parameters.Add("IsGoingBackBool", true);

            var given = new NavigationParameters { { "DeviceId", "0815" } };
            var withParameters = new WizardNavigationResult("NameDevicePage", given);

            Assert.Equal("AvailableNetworksPage", withoutParameters.NavigationUrl);
            Assert.True((bool)withoutParameters.Parameters["IsGoingBackBool"]);
            // Same checks identity, so the given collection is kept as it is, not copied.
            Assert.Same(given, withParameters.Parameters);
        }
    }
}
