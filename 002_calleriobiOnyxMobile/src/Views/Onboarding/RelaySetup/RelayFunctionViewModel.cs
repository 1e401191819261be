/*
 * Holds one relay's function as bindable state: the relay it belongs to and the function's id,
 * name, type, operation, duration in milliseconds and access points. Instances come from the
 * constructor, which copies an existing function when one is given, or from three factories. The
 * factories build a door default, a no-function default, or a known function whose operation
 * receives service clients. RelayFunctionName is derived from type and operation and is
 * re-notified whenever either is replaced. Equals compares content rather than identity, and Clone
 * makes a shallow copy, so clones share the nested view models and DTOs.
 */
using System;
using System.Collections.ObjectModel;
using Prism.Mvvm;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.Relay;

namespace callerio.biOnyx.Mobile.Views.Onboarding.RelaySetup
{
    public class RelayFunctionViewModel : BindableBase, ICloneable
    {
        private FunctionTypeViewModel functionType;

        private RelayOperationViewModel operation;

        private int functionId;

        private string name;

        /// <summary>
        /// Milliseconds; the edit screen divides by 1000 to show seconds and multiplies back when
        /// the user changes it.
        /// </summary>
        private int duration;

        private int number;

        private RelayOverviewDTO relay;

        /// <summary>
        /// Only the count of this collection takes part in equality and hashing.
        /// </summary>
        private ObservableCollection<AccessPointOverviewDTO> accessPoints;

        public int FunctionId
        {
            get => functionId;
            set => SetProperty(ref functionId, value);
        }

        public int Number
        {
            get => number;
            set => SetProperty(ref number, value);
        }

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        public FunctionTypeViewModel FunctionType
        {
            get => functionType;
            set
            {
                SetProperty(ref functionType, value);
                // Replacing the view model re-notifies RelayFunctionName. Changing Type on the
                // existing instance does not go through this setter.
                RaisePropertyChanged(nameof(RelayFunctionName));
            }
        }

        public int Duration
        {
            get => duration;
            set => SetProperty(ref duration, value);
        }

        public RelayOperationViewModel Operation
        {
            get => operation;
            set
            {
                SetProperty(ref operation, value);
                RaisePropertyChanged(nameof(RelayFunctionName));
            }
        }

        public ObservableCollection<AccessPointOverviewDTO> AccessPoints
        {
            get => accessPoints;
            set => SetProperty(ref accessPoints, value);
        }

        public RelayOverviewDTO Relay
        {
            get => relay;
            set => SetProperty(ref relay, value);
        }

        public string RelayFunctionName
        {
            // Empty until both type and operation are present, for example after the constructor
            // was called without a function.
            get => FunctionType != null && Operation != null ? LocalizationHelper.GetRelayFunctionName(FunctionType.Type, Operation.RelayOperation) : string.Empty;
        }

        public RelayFunctionViewModel(RelayOverviewDTO relay, FunctionOverviewDTO function = null)
        {
            // The relay is required, and Number is copied from it at construction.
            Relay = relay ?? throw new ArgumentNullException(nameof(relay));
            Number = relay.Number;

            // Without a function, FunctionType, Operation, AccessPoints and Name stay null; the
            // factories below fill them in.
            if (function != null)
            {
                FunctionId = function.Id;
                Name = function.Name;
                AccessPoints = new ObservableCollection<AccessPointOverviewDTO>();
                FunctionType = new FunctionTypeViewModel(function.Type);
                Duration = function.Duration;
                // Built without service clients, unlike the operation in
                // CreateRelayFunctionWithKnownFunction.
                Operation = new RelayOperationViewModel(function.Operation) { Name = LocalizationHelper.GetRelayOperationName(function.Operation) };
            }
        }

        /// <summary>
        /// Defaults to a door with ActivateDeactivate and 3000 ms, which the edit screen shows as
        /// 3.0 seconds; FunctionId stays 0.
        /// </summary>
        public static RelayFunctionViewModel CreateDefaultWithFunctionForRelay(RelayOverviewDTO relay)
        {
            return new RelayFunctionViewModel(relay)
            {
                Number = relay.Number,
                Name = Translations.RelayDefaultName,
                AccessPoints = new ObservableCollection<AccessPointOverviewDTO>(),
                FunctionType = new FunctionTypeViewModel(FunctionTypeEnum.Door),
                Operation = new RelayOperationViewModel(Shared.Models.DTO.Relay.RelayOperationEnum.ActivateDeactivate) { Name = Translations.RelayOpen },
                Duration = 3000,
            };
        }

        /// <summary>
        /// No function: empty name, NoOperation and 3000 ms, so the edit screen loads it as 3
        /// seconds.
        /// </summary>
        public static RelayFunctionViewModel CreateDefaultWithoutFunctionForRelay(RelayOverviewDTO relay)
        {
            return new RelayFunctionViewModel(relay)
            {
                Number = relay.Number,
                Name = string.Empty,
                AccessPoints = new ObservableCollection<AccessPointOverviewDTO>(),
                FunctionType = new FunctionTypeViewModel(FunctionTypeEnum.NoFunction),
                Operation = new RelayOperationViewModel(Shared.Models.DTO.Relay.RelayOperationEnum.NoOperation) { Name = Translations.RelayNoFunction },
                Duration = 3000,
            };
        }

        /// <summary>
        /// Function must not be null because its fields are read directly. The optional clients go
        /// to the operation view model, and FunctionId is copied as in the constructor path.
        /// </summary>
        public static RelayFunctionViewModel CreateRelayFunctionWithKnownFunction(RelayOverviewDTO relay, FunctionOverviewDTO function, IFunctionServiceClient functionServiceClient = null, IUserInteractionService userInteractionService = null)
        {
            return new RelayFunctionViewModel(relay)
            {
                Number = relay.Number,
                Name = function.Name,
                AccessPoints = new ObservableCollection<AccessPointOverviewDTO>(),
                FunctionType = new FunctionTypeViewModel(function.Type),
                Operation = new RelayOperationViewModel(function.Operation, function.Id, functionServiceClient, userInteractionService) { Name = LocalizationHelper.GetRelayOperationName(function.Operation) },
                Duration = function.Duration,
                FunctionId = function.Id,
            };
        }

        public override bool Equals(object obj)
        {
            // Equal when the displayed values and the relay's identity fields match. FunctionId is
            // not compared, and access points are compared only by count, so two different lists
            // of three entries compare equal.
            if (obj is RelayFunctionViewModel relayFunction &&
                Number == relayFunction.Number &&
                Name == relayFunction.Name &&
                FunctionType?.Type == relayFunction.FunctionType?.Type &&
                Duration == relayFunction.Duration &&
                Operation?.RelayOperation == relayFunction.Operation?.RelayOperation &&
                Operation?.Name == relayFunction.Operation?.Name &&
                Operation?.Image == relayFunction.Operation?.Image &&
                AccessPoints?.Count == relayFunction.AccessPoints?.Count &&
                Relay?.Id == relayFunction.Relay?.Id &&
                Relay?.ActorDeviceId == relayFunction.Relay?.ActorDeviceId &&
                Relay?.Number == relayFunction.Relay?.Number)
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // This hash uses a subset of the values that Equals compares, so instances that compare
            // equal produce the same hash.
            return HashCode.Combine(Number, Name, FunctionType?.Type, Duration, Operation?.RelayOperation, Operation?.Name, AccessPoints?.Count, Relay?.Id);
        }

        public object Clone()
        {
            // MemberwiseClone copies references, so a clone shares FunctionType, Operation,
            // AccessPoints and Relay with the original. Setting FunctionType.Type on one, as the
            // edit screen's selection handler does, changes both.
            return MemberwiseClone();
        }
    }
}
