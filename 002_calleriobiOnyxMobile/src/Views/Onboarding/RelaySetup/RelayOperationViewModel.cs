/*
 * A bindable view model for one relay operation that exposes a command and flips IsExecuting
 * around each run. With a positive function id, the command fetches the function's details and
 * executes the function through the function service client. It sends timeouts to the device
 * communication failure service and other failures to the user interaction service. Without a
 * positive id it only waits two seconds. The services are optional in the constructor but must be
 * present once a positive id is used.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared.Models.DTO.Relay;
using Prism.Mvvm;

namespace callerio.biOnyx.Mobile.Views.Onboarding.RelaySetup
{
    public class RelayOperationViewModel : BindableBase, ICommandExecutionContext
    {
        private readonly IFunctionServiceClient functionServiceClient;
        private readonly IUserInteractionService userInteractionService;
        private readonly IDeviceCommunicationFailureService deviceCommunicationFailureService;
        /// <summary>
        /// Values of zero or below, including the default -1, select the delay-only path in
        /// ExecuteOperationAsync.
        /// </summary>
        private readonly int functionId;

        private bool isExecuting;
        private string name;
        private string image;
        private RelayOperationEnum relayOperation;
        private ICommand operation;

        public RelayOperationEnum RelayOperation {
            get => relayOperation;
            set => SetProperty(ref relayOperation, value);
        }

        public string Name {
            get => name;
            set => SetProperty(ref name, value);
        }

        public string Image {
            get => image;
            set => SetProperty(ref image, value);
        }

        public bool IsExecuting {
            get => isExecuting;
            // Only ExecuteOperationAsync changes this, so bindings see true for the whole run,
            // error dialogs included.
            private set => SetProperty(ref isExecuting, value);
        }

        public ICommand Operation {
            get => operation;
            set => SetProperty(ref operation, value);
        }

        public RelayOperationViewModel(RelayOperationEnum relayOperation, int functionId = -1,
                                       IFunctionServiceClient functionServiceClient = null,
                                       IUserInteractionService userInteractionService = null,
                                       IDeviceCommunicationFailureService deviceCommunicationFailureService = null)
        {
            RelayOperation = relayOperation;

            this.functionServiceClient = functionServiceClient;
            this.userInteractionService = userInteractionService;
            this.deviceCommunicationFailureService = deviceCommunicationFailureService;
            this.functionId = functionId;

            // Built once here; the public setter lets the bound command be swapped later.
            Operation = this.CreateCommand(ExecuteOperationAsync);
        }

        private async Task ExecuteOperationAsync()
        {
            IsExecuting = true;
            // The parameter check runs before the try, so a missing service surfaces as an
            // InvalidOperationException rather than a connection error dialog.
            if (functionId > 0)
            {
                // For testing purpose service can be null
                CheckFunctionExecutionParameters();

                // The details task is awaited inside the try, so a failed fetch shows its error.
                var functionDetailsTask = functionServiceClient.GetFunctionDetailsAsync(functionId);

                try
                {
                    // ConfigureAwait(true) resumes on the captured context, so the property
                    // changes below are raised there.
                    var functionDetails = await functionDetailsTask.ConfigureAwait(true);
                    var result = await functionServiceClient.ExecuteFunctionAsync(functionDetails).ConfigureAwait(true);

                    IsExecuting = false;
                    // A false result from the service is a failure without an exception, so the
                    // error dialog is shown with no argument.
                    if (!result)
                    {
                        await userInteractionService.DisplayAndHandleConnectionErrorAsync().ConfigureAwait(true);
                    }
                }
                catch (TaskCanceledException exception) when (functionDetailsTask.Status == TaskStatus.RanToCompletion)
                {
                    // The filter matches only if details were fetched, so the cancellation came
                    // from the execution step and the device id can be read from the result; a
                    // cancelled details fetch falls to the general catch.
                    await deviceCommunicationFailureService
                          .HandleDeviceCommunicationTimedOutAsync(functionDetailsTask.Result.DeviceId, true, exception)
                          .ConfigureAwait(true);
                    return;
                }
                catch (Exception exception)
                {
                    await userInteractionService.DisplayAndHandleConnectionErrorAsync(exception).ConfigureAwait(true);
                    return;
                }
                finally
                {
                    // Runs after the awaited handlers finish, so IsExecuting stays true until any
                    // dialog or failure handling completes.
                    IsExecuting = false;
                }
            }
            else
            {
                // With no function to call, the two-second wait still shows the executing state.
                await Task.Delay(2000).ConfigureAwait(true);
                IsExecuting = false;
            }
        }

        private void CheckFunctionExecutionParameters()
        {
            if (functionServiceClient == null)
                throw new InvalidOperationException($"{nameof(functionServiceClient)} must be specified!");

            if (userInteractionService == null)
                throw new InvalidOperationException($"{nameof(userInteractionService)} must be specified!");
        }
    }
}
