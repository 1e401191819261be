/*
 * Runs the title-bar exit of the token pairing page in local mode on the shared started app and
 * checks that it ends on the welcome page, while capturing the error output so that any unhandled
 * exception reported there fails the test.
 */
using System;
using System.IO;
using callerio.biOnyx.Host;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Core.AppState;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;
using Xunit;
using OnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode.OnboardingMode;

namespace callerio.biOnyx.Tests.Start
{
    [Collection(nameof(StartedApp))]
    public class ConnectWithTokenExitTests : IClassFixture<StartedApp>
    {
        readonly StartedApp app;

        public ConnectWithTokenExitTests(StartedApp app) => this.app = app;

        /// <summary>The exit in the title bar of the token pairing page, in local mode, leaves for the intro page with nothing thrown.</summary>
        [Fact]
        public void ExitFromTheTokenPageInLocalModeEndsOnTheIntro()
        {
            var errors = new StringWriter();
            var output = Console.Error;
            // Errors go to the writer until the finally block restores the old stream, so the
            // tests that run after this one still write to the real error output.
            Console.SetError(errors);
            try
            {
                app.OnMainThread(() =>
                {
                    // The mode is set on the shared state service before the exit runs, because
                    // the exit is tested for local mode.
                    ContainerLocator.Container.Resolve<IAppStateService>().OnboardingMode = OnboardingMode.LocalMode;
                    var page = (TitlebarPage)ContainerLocator.Container.Resolve(typeof(object), "ConnectWithTokenPage");
                    // The page is resolved directly instead of being navigated to, so its view
                    // model is wired here before BackCommand runs.
                    ViewModelLocator.SetAutowireViewModel(page, true);
                    page.BackCommand.Execute(null);
                    return 0;
                });
                app.Loop.WaitIdle(1000, 30000);
            }
            finally
            {
                Console.SetError(output);
            }

            Assert.Equal("BionyxWelcomePage", app.OnMainThread(() => PageText.CurrentPage().GetType().Name));
            Assert.DoesNotContain("Unhandled", errors.ToString(), StringComparison.Ordinal);
        }
    }
}
