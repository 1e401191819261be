using System.Linq;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Views.Function.AssignFunction.List;
using callerio.biOnyx.Tests.Start;
using Prism.Ioc;
using Xamarin.Forms;
using Xunit;
using static callerio.biOnyx.Tests.Start.StartedApp;

namespace callerio.biOnyx.Tests.Mobile
{
    [Collection(nameof(StartedApp))]
    public class AssignFunctionsJobTests : IClassFixture<StartedApp>
    {
        readonly StartedApp app;

        public AssignFunctionsJobTests(StartedApp app) => this.app = app;

        /// <summary>
        /// The function list gets its view model as navigation builds it, before Initialize hands it the assigned
        /// functions: it shows busy, and its list view starts no load, which would filter on functions not yet handed.
        /// </summary>
        [Fact]
        public void FunctionListShowsBusyWithoutLoadingBeforeItHasItsParameters()
        {
            var (loaded, refreshing) = app.OnMainThread(() =>
            {
                var page = (Page)ContainerLocator.Container.Resolve(typeof(object), nameof(AssignFunctionsListPage));
                var viewModel = ContainerLocator.Container.Resolve<AssignFunctionsListPageViewModel>();
                bool ran = false;
                ((ICommandAdapter)viewModel.RefreshCommand).PropertyChanged += (sender, args) => ran = true;
                page.BindingContext = viewModel;
                return (ran, Descendants(page).OfType<RefreshView>().Single().IsRefreshing);
            });
            Assert.False(loaded);
            Assert.True(refreshing);
        }
    }
}
