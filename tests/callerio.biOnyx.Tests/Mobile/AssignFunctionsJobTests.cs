using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using callerio.biOnyx.Mobile.Views.AccessProperty.Manage.AssignedFunctions;
using callerio.biOnyx.Mobile.Views.Function.AssignFunction.List;
using callerio.biOnyx.Shared.Models.DTO.Function;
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

        /// <summary>Save with no function left and Back picked in the no-functions dialog keeps the user on the page.</summary>
        [Fact]
        public async Task SaveWithNoFunctionsAndBackPickedStaysOnThePage()
        {
            var navigation = DispatchProxy.Create<INavigationServiceExt, Cloud.WebhookJobTests.RecordingProxy>();
            var services = OnboardingStartTests.Answering<IBaseServices>(("get_" + nameof(IBaseServices.navigationServiceExt), navigation));
            var constructor = typeof(AssignedFunctionsPageViewModel).GetConstructors().Single();
            var page = (AssignedFunctionsPageViewModel)constructor.Invoke(constructor.GetParameters().Select(p => p.ParameterType == typeof(IBaseServices)
                ? services : DispatchProxy.Create(p.ParameterType, typeof(Cloud.WebhookJobTests.NothingProxy))).ToArray());
            page.FunctionsForAccessPoint = new List<AssignedFunctionsViewModel>();
            foreach (var loaded in new[] { "oldAssignments", "oldEmptyAssignments" })
            {
                typeof(AssignedFunctionsPageViewModel).GetField(loaded, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, new List<FunctionApAccessPropertyAssignmentDto>());
            }

            // The user interaction service answers the dialog with false: Back.
            await (Task)typeof(AssignedFunctionsPageViewModel).GetMethod("OnSaveAsync", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, null);

            Assert.Empty(((Cloud.WebhookJobTests.RecordingProxy)(object)navigation).Calls);
        }
    }
}
