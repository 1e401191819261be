/*
 * Declares the bindable properties of a partial FlexLayout control. Each static BindableProperty
 * registers a name, a value type and a default value with Xamarin.Forms. Each matching CLR
 * property reads and writes through GetValue and SetValue, so XAML bindings and code share one
 * stored value.
 */
using Essential.DeviceInfo;
using FluentValidation;
using callerio.biOnyx.Device.DeviceCommunication.Models.Response;
using callerio.biOnyx.Mobile.Core.Extensions;
using callerio.biOnyx.Shared.Models.Function;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Functions
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FunctionConfigurationCollectionComponent : FlexLayout
    {
        /// <summary>
        /// No default value is given, so the item source is null until a binding or a caller sets
        /// it. The registered name has to match the CLR property name for name-based bindings to
        /// resolve.
        /// </summary>
        public static readonly BindableProperty FunctionItemSourceProperty =
         BindableProperty.Create("FunctionItemSource", typeof(IEnumerable<FunctionViewModel>), typeof(FunctionConfigurationCollectionComponent));

        public static readonly BindableProperty IsBusyTextVisibleProperty =
        BindableProperty.Create("IsBusyTextVisible", typeof(bool), typeof(FunctionConfigurationCollectionComponent), false);

        /// <summary>
        /// Defaults to true, unlike the other two flags, so execution stays allowed unless
        /// something sets it to false.
        /// </summary>
        public static readonly BindableProperty IsFunctionExecutionAllowedProperty =
        BindableProperty.Create("IsFunctionExecutionAllowed", typeof(bool), typeof(FunctionConfigurationCollectionComponent), true);

        /// <summary>
        /// The add, remove and edit commands all default to null, so any code that invokes them has
        /// to allow for an unset command.
        /// </summary>
        public static readonly BindableProperty AddFunctionCommandProperty =
         BindableProperty.Create("AddFunctionCommand", typeof(ICommand), typeof(FunctionConfigurationCollectionComponent), null);

        public static readonly BindableProperty RemoveFunctionCommandProperty =
         BindableProperty.Create("RemoveFunctionCommand", typeof(ICommand), typeof(FunctionConfigurationCollectionComponent), null);

        public static readonly BindableProperty EditFunctionCommandProperty =
         BindableProperty.Create("EditFunctionCommand", typeof(ICommand), typeof(FunctionConfigurationCollectionComponent), null);

        /// <summary>
        /// Defaults to false, so the forced default height calculation is off unless it is set
        /// explicitly.
        /// </summary>
        public static readonly BindableProperty ForceDefaultHeightCalculationProperty =
         BindableProperty.Create("ForceDefaultHeightCalculation", typeof(bool), typeof(FunctionConfigurationCollectionComponent), false);

        /// <summary>
        /// The getter casts the stored value, so it returns null while no item source has been set.
        /// </summary>
        public IEnumerable<FunctionViewModel> FunctionItemSource { get => (IEnumerable<FunctionViewModel>)GetValue(FunctionItemSourceProperty); set => SetValue(FunctionItemSourceProperty, value); }

        public bool IsBusyTextVisible { get => (bool)GetValue(IsBusyTextVisibleProperty); set => SetValue(IsBusyTextVisibleProperty, value); }

        public bool IsFunctionExecutionAllowed { get => (bool)GetValue(IsFunctionExecutionAllowedProperty); set => SetValue(IsFunctionExecutionAllowedProperty, value); }

        public ICommand AddFunctionCommand { get => (ICommand)GetValue(AddFunctionCommandProperty); set => SetValue(AddFunctionCommandProperty, value); }

        public ICommand RemoveFunctionCommand { get => (ICommand)GetValue(RemoveFunctionCommandProperty); set => SetValue(RemoveFunctionCommandProperty, value); }

        public ICommand EditFunctionCommand { get => (ICommand)GetValue(EditFunctionCommandProperty); set => SetValue(EditFunctionCommandProperty, value); }

        public bool ForceDefaultHeightCalculation { get => (bool)GetValue(ForceDefaultHeightCalculationProperty); set => SetValue(ForceDefaultHeightCalculationProperty, value); }
    }
}
