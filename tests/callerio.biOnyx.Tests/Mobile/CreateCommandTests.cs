/*
 * Checks the command that CreateCommand builds on a BindableBase owner that implements
 * ICommandExecutionContext. An observed property raises CanExecuteChanged and re-evaluates the
 * predicate. While an asynchronous execute is still awaiting, the command reports busy, refuses
 * CanExecute and drops a second Execute.
 */
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.Commands;
using Prism.Mvvm;
using Xunit;

namespace callerio.biOnyx.Tests.Mobile
{
    public class CreateCommandTests
    {
        [Fact]
        public void ObservedPropertyReEvaluatesCanExecute()
        {
            var owner = new Owner();
            var command = owner.CreateCommand(() => Task.CompletedTask, () => owner.Name != null)
                               .ObservesProperty(() => owner.Name);
            int changes = 0;
            command.CanExecuteChanged += (sender, e) => changes++;

            Assert.False(command.CanExecute(null));
            // Setting the observed property through SetProperty raises the single
            // CanExecuteChanged that is counted below.
            owner.Name = "Front door";

            Assert.Equal(1, changes);
            Assert.True(command.CanExecute(null));
        }

        [Fact]
        public async Task RunningCommandIsBusyAndIgnoresASecondExecute()
        {
            var owner = new Owner();
            var release = new TaskCompletionSource<bool>();
            int runs = 0;
            var command = owner.CreateCommand<string>(async name =>
            {
                runs++;
                await release.Task;
            });

            command.Execute("first");
            Assert.True(command.IsExecuting);
            Assert.False(command.CanExecute("second"));
            // Dropped, so runs stays at 1, because the first execute is still waiting on the
            // release task.
            command.Execute("second");

            release.SetResult(true);
            // Yield lets the continuation after the released await run before IsExecuting and
            // CanExecute are checked again.
            await Task.Yield();

            Assert.Equal(1, runs);
            Assert.False(command.IsExecuting);
            Assert.True(command.CanExecute("third"));
        }

        private sealed class Owner : BindableBase, ICommandExecutionContext
        {
            private string name;

            public string Name
            {
                get => this.name;
                set => this.SetProperty(ref this.name, value);
            }
        }
    }
}
