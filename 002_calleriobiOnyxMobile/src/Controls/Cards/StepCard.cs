/*
 * Lays out one row: a step-number label and a check label in the first position, then a header
 * over a subheader that fill the rest. The visibility of the first two labels follows IsCompleted.
 * Taps are handled by the inherited ClickCard behaviour.
 */
using callerio.biOnyx.Mobile.Converters;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Cards
{
    /// <summary>
    /// A card for one step of a sequence: the step number (a check mark once the step is
    /// completed), a header and a subheader. Tapping it runs its command.
    /// </summary>
    public class StepCard : ClickCard
    {
        public static readonly BindableProperty StepProperty =
            BindableProperty.Create(nameof(Step), typeof(int), typeof(StepCard));

        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(string), typeof(StepCard));

        public static readonly BindableProperty SubheaderProperty =
            BindableProperty.Create(nameof(Subheader), typeof(string), typeof(StepCard));

        public static readonly BindableProperty IsCompletedProperty =
            BindableProperty.Create(nameof(IsCompleted), typeof(bool), typeof(StepCard), false);

        public StepCard()
        {
            var step = new Label { FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Start };
            // The int Step becomes the label text, so the default 0 shows as 0 until Step is set.
            step.SetBinding(Label.TextProperty, new Binding(nameof(this.Step), source: this));
            // The number's visibility goes through BooleanInverterConverter, while the check label
            // below binds IsCompleted directly; together the two bindings decide which label
            // appears.
            step.SetBinding(IsVisibleProperty, new Binding(nameof(this.IsCompleted), source: this, converter: new BooleanInverterConverter()));

            // Both labels stay in the layout and only their visibility changes, so the step number
            // keeps its binding while it is hidden.
            var completed = new Label { Text = "\u2713", FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Start };
            completed.SetBinding(IsVisibleProperty, new Binding(nameof(this.IsCompleted), source: this));

            var header = new Label { FontAttributes = FontAttributes.Bold };
            header.SetBinding(Label.TextProperty, new Binding(nameof(this.Header), source: this));

            var subheader = new Label();
            subheader.SetBinding(Label.TextProperty, new Binding(nameof(this.Subheader), source: this));

            // FillAndExpand lets the text column take the width left over after the marker labels.
            var texts = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Children = { header, subheader } };
            // Spacing 12 separates the marker labels and the text column.
            this.Content = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 12, Children = { step, completed, texts } };
        }

        public int Step
        {
            get => (int)this.GetValue(StepProperty);
            set => this.SetValue(StepProperty, value);
        }

        public string Header
        {
            get => (string)this.GetValue(HeaderProperty);
            set => this.SetValue(HeaderProperty, value);
        }

        public string Subheader
        {
            get => (string)this.GetValue(SubheaderProperty);
            set => this.SetValue(SubheaderProperty, value);
        }

        public bool IsCompleted
        {
            get => (bool)this.GetValue(IsCompletedProperty);
            set => this.SetValue(IsCompletedProperty, value);
        }
    }
}
