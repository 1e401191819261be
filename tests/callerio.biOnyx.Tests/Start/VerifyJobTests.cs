/*
 * Opens the invitation scan page through the welcome page's command on the shared app, then
 * presses back and checks that the welcome page is shown again.
 */
using callerio.biOnyx.Host;
using callerio.biOnyx.Mobile.Views.AppIntro;
using Xamarin.Forms;
using Xunit;

namespace callerio.biOnyx.Tests.Start
{
    [Collection(nameof(StartedApp))]
    public class VerifyJobTests : IClassFixture<StartedApp>
    {
        readonly StartedApp app;

        public VerifyJobTests(StartedApp app) => this.app = app;

        /// <summary>The invitation scan page, whose title bar has no back command of its own, is left with the back button.</summary>
        [Fact]
        public void InvitationScanPageIsLeftWithBack()
        {
            app.OnMainThread(() =>
            {
                ((BionyxWelcomePageViewModel)PageText.CurrentPage().BindingContext).EnterInvitationCode.Execute(null);
                return 0;
            });
            // Navigation runs on the main loop, so the test waits until the loop is idle before it
            // reads the current page.
            app.Loop.WaitIdle(1000, 30000);
            Assert.Equal("EnterInvitationScanPage", app.OnMainThread(() => PageText.CurrentPage().GetType().Name));

            app.OnMainThread(() => PageText.CurrentPage().SendBackButtonPressed());
            app.Loop.WaitIdle(1000, 30000);
            Assert.Equal("BionyxWelcomePage", app.OnMainThread(() => PageText.CurrentPage().GetType().Name));
        }
    }
}
