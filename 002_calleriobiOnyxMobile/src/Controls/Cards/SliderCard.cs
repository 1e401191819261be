/*
 * Shows a header label above a Slider whose range and value are bound to the card. Each slider
 * change is first snapped to a multiple of SliderStep. An off-grid value is written back to the
 * slider, and only the resulting on-grid change runs Command. The value also flows back out
 * through the TwoWay SliderValue.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Cards
{
    /// <summary>
    /// A card with a header and a slider whose value snaps to SliderStep; a change runs the
    /// command.
    /// </summary>
    public class SliderCard : ContentCard
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(string), typeof(SliderCard));

        public static readonly BindableProperty SliderValueProperty =
            BindableProperty.Create(nameof(SliderValue), typeof(double), typeof(SliderCard), 0d, defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty SliderStepProperty =
            BindableProperty.Create(nameof(SliderStep), typeof(double), typeof(SliderCard), 1d);

        public static readonly BindableProperty MinimumProperty =
            BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SliderCard), 0d);

        public static readonly BindableProperty MaximumProperty =
            BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SliderCard), 100d);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SliderCard));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(SliderCard));

        public SliderCard()
        {
            var header = new Label();
            header.SetBinding(Label.TextProperty, new Binding(nameof(this.Header), source: this));
            var slider = new Slider();
            // Maximum is bound before Minimum because Slider rejects a Minimum above its current
            // Maximum, which starts at 1; a Minimum of 10 would fail if it were applied first.
            slider.SetBinding(Slider.MaximumProperty, new Binding(nameof(this.Maximum), source: this));
            slider.SetBinding(Slider.MinimumProperty, new Binding(nameof(this.Minimum), source: this));
            slider.SetBinding(Slider.ValueProperty, new Binding(nameof(this.SliderValue), BindingMode.TwoWay, source: this));
            slider.ValueChanged += (sender, e) =>
            {
                // A zero or negative step falls back to 1, which keeps the division below from
                // yielding infinity or NaN.
                double step = this.SliderStep > 0 ? this.SliderStep : 1d;
                // With step 5, a value of 12.6 gives 12.6 / 5 = 2.52, which rounds to 3, so 15.
                // Math.Round rounds halves to even, so 12.5 gives 2.5, which rounds to 2, so 10.
                double snapped = Math.Round(e.NewValue / step) * step;
                if (snapped != e.NewValue)
                {
                    // Writing the snapped value raises ValueChanged again with an on-grid value;
                    // returning here keeps the command from also running for the raw value.
                    slider.Value = snapped;
                    return;
                }

                // Without a CommandParameter, the command receives the snapped value as a boxed
                // double.
                var parameter = this.CommandParameter ?? snapped;
                if (this.Command?.CanExecute(parameter) == true)
                {
                    this.Command.Execute(parameter);
                }
            };
            this.Content = new StackLayout { Children = { header, slider } };
        }

        public string Header
        {
            get => (string)this.GetValue(HeaderProperty);
            set => this.SetValue(HeaderProperty, value);
        }

        public double SliderValue
        {
            get => (double)this.GetValue(SliderValueProperty);
            set => this.SetValue(SliderValueProperty, value);
        }

        public double SliderStep
        {
            get => (double)this.GetValue(SliderStepProperty);
            set => this.SetValue(SliderStepProperty, value);
        }

        public double Minimum
        {
            get => (double)this.GetValue(MinimumProperty);
            set => this.SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)this.GetValue(MaximumProperty);
            set => this.SetValue(MaximumProperty, value);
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
    }
}
