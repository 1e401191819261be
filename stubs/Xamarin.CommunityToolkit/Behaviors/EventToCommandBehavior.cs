// Stands in for Xamarin.CommunityToolkit's EventToCommandBehavior.
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
    /// <summary>
    /// Runs <see cref="Command"/> when the attached view raises the event named by
    /// <see cref="EventName"/>; the parameter is <see cref="CommandParameter"/>, or the event's
    /// arguments when none is set. The behavior takes the view's binding context, so its
    /// bindings resolve against the view's view model.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(
            nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null,
            propertyChanged: (b, o, n) => ((EventToCommandBehavior)b).RegisterEvent());

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior), null);

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
            nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior), null);

        private static readonly MethodInfo OnEventMethod =
            typeof(EventToCommandBehavior).GetMethod(nameof(OnTriggerHandled), BindingFlags.Instance | BindingFlags.NonPublic);

        private View view;
        private EventInfo eventInfo;
        private Delegate eventHandler;

        public string EventName
        {
            get => (string)this.GetValue(EventNameProperty);
            set => this.SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)this.GetValue(CommandProperty);
            set => this.SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => this.GetValue(CommandParameterProperty);
            set => this.SetValue(CommandParameterProperty, value);
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            this.view = bindable;
            this.BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += this.OnViewBindingContextChanged;
            this.RegisterEvent();
        }

        protected override void OnDetachingFrom(View bindable)
        {
            this.UnregisterEvent();
            bindable.BindingContextChanged -= this.OnViewBindingContextChanged;
            this.view = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnViewBindingContextChanged(object sender, EventArgs e)
        {
            this.BindingContext = this.view?.BindingContext;
        }

        private void RegisterEvent()
        {
            this.UnregisterEvent();
            if (this.view == null || string.IsNullOrWhiteSpace(this.EventName))
            {
                return;
            }

            this.eventInfo = this.view.GetType().GetRuntimeEvent(this.EventName)
                ?? throw new ArgumentException($"{nameof(EventToCommandBehavior)}: no event named {this.EventName} on {this.view.GetType().Name}");
            this.eventHandler = OnEventMethod.CreateDelegate(this.eventInfo.EventHandlerType, this);
            this.eventInfo.AddEventHandler(this.view, this.eventHandler);
        }

        private void UnregisterEvent()
        {
            if (this.eventInfo != null && this.eventHandler != null && this.view != null)
            {
                this.eventInfo.RemoveEventHandler(this.view, this.eventHandler);
            }

            this.eventInfo = null;
            this.eventHandler = null;
        }

        private void OnTriggerHandled(object sender, object eventArgs)
        {
            var command = this.Command;
            // The event arguments reach the command unchanged in this stub, whereas the toolkit's
            // behavior can first pass them through an EventArgsConverter when one is set.
            var parameter = this.CommandParameter ?? eventArgs;
            if (command?.CanExecute(parameter) == true)
            {
                command.Execute(parameter);
            }
        }
    }
}
