// Stands in for Xamarin.CommunityToolkit's ValidationBehavior (base of the validation behaviors).
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors.Internals
{
    /// <summary>
    /// Validates the value of the attached view's property named by <see cref="ValuePropertyName"/>
    /// (Text by default) and keeps the result in <see cref="IsValid"/>.
    /// </summary>
    public abstract class ValidationBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty IsValidProperty = BindableProperty.Create(
            nameof(IsValid), typeof(bool), typeof(ValidationBehavior), true, BindingMode.OneWayToSource);

        /// <summary>
        /// In this stub each change of Value validates at once with CancellationToken.None, whereas
        /// the toolkit's behavior times checks by its ValidationMode, cancels a check still running
        /// when a newer one starts, and applies its valid and invalid styles to the view.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            nameof(Value), typeof(object), typeof(ValidationBehavior), null,
            propertyChanged: async (b, o, n) => await ((ValidationBehavior)b).ForceValidate().ConfigureAwait(true));

        public static readonly BindableProperty ValuePropertyNameProperty = BindableProperty.Create(
            nameof(ValuePropertyName), typeof(string), typeof(ValidationBehavior), "Text");

        private VisualElement view;

        public bool IsValid
        {
            get => (bool)this.GetValue(IsValidProperty);
            set => this.SetValue(IsValidProperty, value);
        }

        public object Value
        {
            get => this.GetValue(ValueProperty);
            set => this.SetValue(ValueProperty, value);
        }

        public string ValuePropertyName
        {
            get => (string)this.GetValue(ValuePropertyNameProperty);
            set => this.SetValue(ValuePropertyNameProperty, value);
        }

        /// <summary>Validates the current value now and sets <see cref="IsValid"/>.</summary>
        public async ValueTask ForceValidate()
        {
            this.IsValid = await this.ValidateAsync(this.Value, CancellationToken.None).ConfigureAwait(true);
        }

        protected abstract ValueTask<bool> ValidateAsync(object value, CancellationToken token);

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            this.view = bindable;
            this.BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += this.OnViewBindingContextChanged;
            this.SetBinding(ValueProperty, new Binding(this.ValuePropertyName, source: bindable));
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            this.RemoveBinding(ValueProperty);
            bindable.BindingContextChanged -= this.OnViewBindingContextChanged;
            this.view = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnViewBindingContextChanged(object sender, System.EventArgs e)
        {
            this.BindingContext = this.view?.BindingContext;
        }
    }
}
