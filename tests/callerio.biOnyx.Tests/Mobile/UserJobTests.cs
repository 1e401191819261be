using System;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.MockService;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.FormsServices.Essentials;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Prism.Mvvm;
using Xamarin.Essentials.Implementation;
using Xunit;

namespace callerio.biOnyx.Tests.Mobile
{
    /// <summary>
    /// Users and administrators: the wizard steps that add them and the local system they are
    /// kept in.
    /// </summary>
    public class UserJobTests
    {
        [Fact]
        public void StepThatCannotGoForwardDoesNotRun()
        {
            int runs = 0;
            var command = new Step().CreateCommand<object>(_ => { runs++; return Task.CompletedTask; }, _ => false);

            command.Execute(null);

            Assert.Equal(0, runs);
        }

        [Fact]
        public async Task ChangeThatFailsValidationLeavesTheKeptSystem()
        {
            var preferences = new PreferenceStorageService();
            var appState = new AppStateService(preferences) { CurrentDeviceConnection = new DeviceConnectionMock { SerialNumber = Guid.NewGuid().ToString("N") } };
            var system = new LocalModeSystem(Guid.NewGuid()) { SchemaVersion = LocalModeSystem.LatestSchemaVersion };
            system.Users.Add(new User(Guid.NewGuid()) { Name = "Anna", Role = UserRole.Administrator });
            preferences.SetPreferenceByValue("LocalModeSystem_" + appState.CurrentDeviceConnection.SerialNumber, JsonConvert.SerializeObject(system));
            var synchronizer = new StateSynchronizerLocalMode(appState, new SecureStorageService(), preferences, new DeviceInfoImplementation(), NullLogger<StateSynchronizerLocalMode>.Instance);

            LocalModeSystem kept = await synchronizer.LoadFromCacheAsync();
            kept.Users.Add(new User(Guid.NewGuid()) { Name = string.Empty });
            await Assert.ThrowsAnyAsync<Exception>(() => synchronizer.SaveAsync(kept));

            Assert.Equal("Anna", Assert.Single((await synchronizer.LoadFromCacheAsync()).Users).Name);
        }

        private sealed class Step : BindableBase, ICommandExecutionContext
        {
        }
    }
}
