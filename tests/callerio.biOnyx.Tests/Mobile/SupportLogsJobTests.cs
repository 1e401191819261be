using System;
using System.IO;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Tests.Start;
using Microsoft.Extensions.Logging;
using Prism.Ioc;
using Xunit;

namespace callerio.biOnyx.Tests.Mobile
{
    [Collection(nameof(StartedApp))]
    public class SupportLogsJobTests : IClassFixture<StartedApp>
    {
        readonly StartedApp app;

        public SupportLogsJobTests(StartedApp app) => this.app = app;

        /// <summary>
        /// An accepted CollectAppLogs request sets the time limit on the app's TestConfiguration; the console logger
        /// reads the same one, so the app log file is written in the same run.
        /// </summary>
        [Fact]
        public async Task CollectingAppLogsWritesTheAppLogInTheSameRun()
        {
            var testConfiguration = app.OnMainThread(() => ContainerLocator.Container.Resolve<TestConfiguration>());
            testConfiguration.EnableTraceFileUntil = DateTime.UtcNow.AddMinutes(5);
            try
            {
                ContainerLocator.Container.Resolve<ILoggerFactory>().CreateLogger("Support").LogInformation("collected in this run");
                string file = ConsoleLogger.GetAppLogsFilePath();
                for (int i = 0; i < 50 && !File.Exists(file); i++)
                {
                    await Task.Delay(100);
                }
                Assert.Contains("collected in this run", File.Exists(file) ? File.ReadAllText(file) : string.Empty);
            }
            finally
            {
                testConfiguration.EnableTraceFileUntil = default;
            }
        }
    }
}
