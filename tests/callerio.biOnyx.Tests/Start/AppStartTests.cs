using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Host;
using callerio.biOnyx.Mobile;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.FirstSteps;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.EnrollmentHint;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.MoveToAccessPoint;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard.Metadata;
using callerio.biOnyx.Mobile.Views.Dashboard.FirstSteps;
using callerio.biOnyx.Mobile.Views.Onboarding.InvalidOsVersion;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Tests.Cloud;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;
using Xunit;

namespace callerio.biOnyx.Tests.Start
{
    /// <summary>The App, started as the host starts it, on its own main loop, with an empty data folder (a first start).</summary>
    public sealed class StartedApp
    {
        public StartedApp()
        {
            var dataFolder = Path.Combine(Path.GetTempPath(), "callerio-start-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder);
            Loop = new MainLoop();
            new Thread(Loop.Run) { IsBackground = true }.Start();
            Program.Start(Loop);
            Loop.WaitIdle(1000, 30000);
        }

        public MainLoop Loop { get; }

        public T OnMainThread<T>(Func<T> work)
        {
            T result = default;
            Loop.Send(_ => result = work(), null);
            return result;
        }

        /// <summary>An element and all the elements below it.</summary>
        public static IEnumerable<Element> Descendants(Element element)
            => new[] { element }.Concat(element.LogicalChildren.OfType<Element>().SelectMany(Descendants));
    }

    /// <summary>
    /// The tests that start an App of their own run apart from the other tests, one class at a time;
    /// some of them read the console or the error output.
    /// </summary>
    [CollectionDefinition(nameof(StartedApp), DisableParallelization = true)]
    public class StartedAppCollection
    {
    }

    public class AppStartTests : IClassFixture<StartedApp>
    {
        readonly StartedApp app;

        public AppStartTests(StartedApp app) => this.app = app;

        /// <summary>On a first start the welcome chain ends on the intro page, whose buttons are bound to its view model's commands.</summary>
        [Fact]
        public void FirstStartShowsTheIntroWithItsCommands()
        {
            var (name, commands) = app.OnMainThread(() =>
            {
                var page = PageText.CurrentPage();
                var buttons = page.LogicalChildren.OfType<Element>().SelectMany(StartedApp.Descendants).OfType<Button>().ToList();
                return (page.GetType().Name, buttons.Select(b => b.Command).ToList());
            });
            Assert.Equal("BionyxWelcomePage", name);
            Assert.NotEmpty(commands);
            Assert.All(commands, Assert.NotNull);
        }

        /// <summary>Every page that the code navigates to by name is registered, loads its XAML and gets its view model, as navigation builds it.</summary>
        [Fact]
        public void EveryPageNavigatedToByNameLoadsWithItsViewModel()
        {
            var names = typeof(NavigationConstants).GetNestedTypes().Prepend(typeof(NavigationConstants)).Append(typeof(PageNames))
                .SelectMany(t => t.GetFields())
                .Where(f => f.IsLiteral && f.FieldType == typeof(string))
                .SelectMany(f => ((string)f.GetRawConstantValue()).Split('?')[0].Split('/'))
                .Where(s => s.EndsWith("Page", StringComparison.Ordinal) && s != nameof(NavigationPage))
                .Distinct().OrderBy(s => s).ToList();
            // Parameter keys and names kept for pages that don't exist are no navigation targets.
            var pageTypes = typeof(App).Assembly.GetTypes().Where(t => typeof(Page).IsAssignableFrom(t)).Select(t => t.Name).ToHashSet();
            names = names.Where(pageTypes.Contains).ToList();
            var failures = app.OnMainThread(() =>
            {
                var found = new List<string>();
                foreach (var name in names)
                {
                    try
                    {
                        var page = (Page)ContainerLocator.Container.Resolve(typeof(object), name);
                        foreach (var shown in page is TabbedPage tabs ? tabs.Children : new[] { page })
                        {
                            if (ViewModelLocator.GetAutowireViewModel(shown) == null)
                            {
                                ViewModelLocator.SetAutowireViewModel(shown, true);
                            }
                            if (shown.BindingContext == null)
                            {
                                found.Add(name + ": no view model for " + shown.GetType().Name);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        found.Add(name + ": " + e.GetBaseException().Message);
                    }
                }
                return found;
            });
            Assert.True(names.Count > 50, "page names found: " + names.Count);
            Assert.True(failures.Count == 0, string.Join("\n", failures));
        }

        /// <summary>The finger that the enrollment wizard or the finger choice hands to the hint page is the one the fingerprint wizard enrolls.</summary>
        [Fact]
        public void EnrollmentHintStartsTheFingerprintWizardWithTheHandedFinger()
        {
            var data = new FingerEnrollmentData(Guid.NewGuid(), false, fid: FingerIdentifier.RightIndex, accessPointId: 3);
            var enrolled = app.OnMainThread(() =>
            {
                var hint = ContainerLocator.Container.Resolve<EnrollmentHintPageViewModel>();
                hint.OnNavigatedTo(new NavigationParameters { { "EnrollmentData", data } });
                return ContainerLocator.Container.Resolve<IEnrollFingerprintWizard>().FingerPrintEnrollmentData;
            });
            Assert.Same(data, enrolled);
        }

        /// <summary>An access point without identification devices opens the step that sends the user to it, with no device named.</summary>
        [Fact]
        public async Task MoveToAccessPointStepOpensForAnAccessPointWithoutDevices()
        {
            var step = app.OnMainThread(() =>
            {
                var container = ContainerLocator.Container;
                var wizard = container.Resolve<EnrollAccessPropertyWizard>();
                wizard.CompleteMoveToAccessPointStep(new ChooseAccessPointResult(new AccessPointDeviceDetailsDTO()));
                return new MoveToAccessPointPageViewModel(container.Resolve<IBaseServices>(), new Core.LocalModeJobTests.Provided<IEnrollAccessPropertyWizard>(wizard),
                    container.Resolve<IServiceClientProvider<IDeviceServiceClient>>(), container.Resolve<IUserInteractionService>(), NullLogger<MoveToAccessPointPageViewModel>.Instance);
            });
            await (Task)typeof(MoveToAccessPointPageViewModel).GetMethod("HandleOnNavigatedToAsync", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(step, null);
            Assert.Null(step.Device);
        }

        /// <summary>A server error while the page for an unsupported OS loads its data is shown as a data access error.</summary>
        [Fact]
        public void InvalidOsVersionPageShowsAServerErrorOnLoading()
        {
            var interaction = DispatchProxy.Create<IUserInteractionService, WebhookJobTests.RecordingProxy>();
            var users = OnboardingStartTests.Answering<IUserServiceClient>((nameof(IUserServiceClient.GetCurrentUserForOutdatedApiAsync),
                Task.FromException<OutdatedApiDTO>(new HttpRequestException("Request failed with status code InternalServerError"))));
            app.OnMainThread(() =>
            {
                new InvalidOsVersionPageViewModel(OnboardingStartTests.Answering<IBaseServices>(), OnboardingStartTests.Answering<IAuthenticationService>(), interaction,
                    OnboardingStartTests.Answering<IRuntimePlatform>(), users, OnboardingStartTests.Answering<IBackupKeyHandlingService>()).OnNavigatedTo(new NavigationParameters());
                return 0;
            });
            Assert.Equal(nameof(IUserInteractionService.DisplayErrorAsync), Assert.Single(((WebhookJobTests.RecordingProxy)(object)interaction).Calls));
        }

        /// <summary>First steps skipped stay hidden when the dashboard loads them again.</summary>
        [Fact]
        public void SkippedFirstStepsStayHiddenOnTheNextLoad()
        {
            app.OnMainThread(() =>
            {
                var steps = new FirstStepsComponentViewModel(ContainerLocator.Container.Resolve<IFirstStepsService>());
                steps.Load();
                steps.SkipFirstStepsCommand.Execute(null);
                return 0;
            });
            app.Loop.WaitIdle(1000, 30000);
            var done = app.OnMainThread(() =>
            {
                var steps = new FirstStepsComponentViewModel(ContainerLocator.Container.Resolve<IFirstStepsService>());
                steps.Load();
                return steps.FirstStepsDone;
            });
            Assert.True(done);
        }
    }
}
