/*
 * Tracks a selected state that drives the border colour and that a tap on the card can change.
 * IsSelected and SelectedBorderColor both call UpdateSelection on change. The card removes its own
 * tap recognizer when a ClickCard is its direct parent, so that only the outer card handles the
 * tap.
 */
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Cards
{
    /// <summary>
    /// A card the user selects by tapping it. In single mode a tap selects it; in multiple mode a
    /// tap toggles it.
    /// </summary>
    public class SelectionCard : ContentCard
    {
        /// <summary>
        /// The change callback does not run for the default false, so the border keeps the Frame's
        /// value until the first change.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(SelectionCard), false, defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((SelectionCard)bindable).UpdateSelection());

        public static readonly BindableProperty SelectionModeProperty =
            BindableProperty.Create(nameof(SelectionMode), typeof(CardSelectionModeEnum), typeof(SelectionCard), CardSelectionModeEnum.Single);

        public static readonly BindableProperty SelectedBorderColorProperty =
            BindableProperty.Create(nameof(SelectedBorderColor), typeof(Color), typeof(SelectionCard), Color.Accent, propertyChanged: (bindable, oldValue, newValue) => ((SelectionCard)bindable).UpdateSelection());

        /// <summary>
        /// Kept in a field so OnParentSet can remove the very recognizer the constructor added.
        /// </summary>
        private readonly TapGestureRecognizer tapGestureRecognizer;

        public SelectionCard()
        {
            this.tapGestureRecognizer = new TapGestureRecognizer { Command = new Command(this.OnTapped) };
            this.GestureRecognizers.Add(this.tapGestureRecognizer);
        }

        public bool IsSelected
        {
            get => (bool)this.GetValue(IsSelectedProperty);
            set => this.SetValue(IsSelectedProperty, value);
        }

        public CardSelectionModeEnum SelectionMode
        {
            get => (CardSelectionModeEnum)this.GetValue(SelectionModeProperty);
            set => this.SetValue(SelectionModeProperty, value);
        }

        public Color SelectedBorderColor
        {
            get => (Color)this.GetValue(SelectedBorderColorProperty);
            set => this.SetValue(SelectedBorderColorProperty, value);
        }

        /// <summary>
        /// Inside a ClickCard the tap belongs to the ClickCard, whose command sets the selection.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Only the direct parent is checked, and the recognizer is not put back if the card
            // later moves to another parent.
            if (this.Parent is ClickCard)
            {
                this.GestureRecognizers.Remove(this.tapGestureRecognizer);
            }
        }

        private void OnTapped()
        {
            if (!this.IsEnabled)
            {
                return;
            }

            // In Single mode a tap on a selected card leaves it selected, so deselection must come
            // through the binding; in Multiple mode true becomes false and back again.
            this.IsSelected = this.SelectionMode == CardSelectionModeEnum.Multiple ? !this.IsSelected : true;
        }

        private void UpdateSelection()
        {
            this.BorderColor = this.IsSelected ? this.SelectedBorderColor : Color.Default;
        }
    }
}
