// Stands in for Xamarin.CommunityToolkit's TouchEffect (its attached properties; no renderer here).
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    /// <summary>Touch gestures of a view, set as attached properties.</summary>
    public static class TouchEffect
    {
        public static readonly BindableProperty LongPressCommandProperty = BindableProperty.CreateAttached(
            "LongPressCommand", typeof(ICommand), typeof(TouchEffect), null);

        public static readonly BindableProperty LongPressCommandParameterProperty = BindableProperty.CreateAttached(
            "LongPressCommandParameter", typeof(object), typeof(TouchEffect), null);

        public static ICommand GetLongPressCommand(BindableObject bindable) => (ICommand)bindable.GetValue(LongPressCommandProperty);

        public static void SetLongPressCommand(BindableObject bindable, ICommand value) => bindable.SetValue(LongPressCommandProperty, value);

        public static object GetLongPressCommandParameter(BindableObject bindable) => bindable.GetValue(LongPressCommandParameterProperty);

        public static void SetLongPressCommandParameter(BindableObject bindable, object value) => bindable.SetValue(LongPressCommandParameterProperty, value);

        /// <summary>Does what a long press on the view does: runs its LongPressCommand with its parameter.</summary>
        public static void RaiseLongPress(BindableObject bindable)
        {
            var command = GetLongPressCommand(bindable);
            var parameter = GetLongPressCommandParameter(bindable);
            if (command?.CanExecute(parameter) == true)
            {
                command.Execute(parameter);
            }
        }
    }
}
