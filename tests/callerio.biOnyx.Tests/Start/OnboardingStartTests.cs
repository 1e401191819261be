using System;
using System.IO;
using System.Windows.Input;
using callerio.biOnyx.Host;
using callerio.biOnyx.Mobile.Views.AppIntro;
using callerio.biOnyx.Mobile.Views.Device.Search;
using Xunit;

namespace callerio.biOnyx.Tests.Start
{
    [Collection(nameof(StartedApp))]
    public class OnboardingStartTests : IClassFixture<StartedApp>
    {
        readonly StartedApp app;

        public OnboardingStartTests(StartedApp app) => this.app = app;

        /// <summary>The local onboarding started from the intro page and left during the device search ends on the intro page once, with nothing thrown.</summary>
        [Fact]
        public void LocalOnboardingLeftDuringTheSearchEndsOnTheIntro()
        {
            // Console.Error is captured for "Unhandled" reports and restored in finally.
            var errors = new StringWriter();
            var output = Console.Error;
            Console.SetError(errors);
            try
            {
                // Each step reads the view model of the page shown at that moment, because every
                // command moves to a new page.
                Run(() => ((BionyxWelcomePageViewModel)PageText.CurrentPage().BindingContext).StartInitialOnboardingCommand);
                Run(() => ((BionyxWelcomeNewDeviceLocalPageViewModel)PageText.CurrentPage().BindingContext).ContinueCommand);
                // The search page must be reached before the exit is tried; otherwise the exit
                // command would not be tested.
                Assert.Equal("SearchDeviceForOnboardingPage", app.OnMainThread(() => PageText.CurrentPage().GetType().Name));
                Run(() => ((SearchDevicePageOnboardingViewModel)PageText.CurrentPage().BindingContext).ExitCommand);
            }
            finally
            {
                Console.SetError(output);
            }

            Assert.Equal("BionyxWelcomePage", app.OnMainThread(() => PageText.CurrentPage().GetType().Name));
            Assert.DoesNotContain("Unhandled", errors.ToString(), StringComparison.Ordinal);
        }

        /// <summary>
        /// Run executes the command on the main thread, then waits for idle outside it.
        /// OnMainThread needs a value back, hence the 0.
        /// </summary>
        void Run(Func<ICommand> command)
        {
            app.OnMainThread(() =>
            {
                command().Execute(null);
                return 0;
            });
            app.Loop.WaitIdle(1000, 30000);
        }
    }
}
