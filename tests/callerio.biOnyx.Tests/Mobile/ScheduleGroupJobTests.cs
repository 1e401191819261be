/*
 * Checks that publishing TimeScheduleChangedEvent through the event aggregator makes a freshly
 * resolved users tab view model fill FilteredUsersViewModel once the app's loop goes idle.
 */
using callerio.biOnyx.Mobile.Core.Events;
using callerio.biOnyx.Mobile.Views.Dashboard.TabPages.UserOverview;
using callerio.biOnyx.Tests.Start;
using Prism.Events;
using Prism.Ioc;
using Xunit;

namespace callerio.biOnyx.Tests.Mobile
{
    [Collection(nameof(StartedApp))]
    public class ScheduleGroupJobTests : IClassFixture<StartedApp>
    {
        readonly StartedApp app;

        public ScheduleGroupJobTests(StartedApp app) => this.app = app;

        /// <summary>A saved time window or assignment reloads the users tab, whose cards show each user's time schedule.</summary>
        [Fact]
        public void ChangedTimeScheduleReloadsTheUsersTab()
        {
            var viewModel = app.OnMainThread(() =>
            {
                var users = ContainerLocator.Container.Resolve<UserOverviewPageViewModel>();
                // Published on the main thread right after the view model is resolved, so only a
                // subscription made while it was built can catch the event.
                ContainerLocator.Container.Resolve<IEventAggregator>().GetEvent<TimeScheduleChangedEvent>().Publish();
                return users;
            });
            app.Loop.WaitIdle(500, 10000);

            Assert.NotNull(viewModel.FilteredUsersViewModel);
        }
    }
}
