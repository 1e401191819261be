using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Cards
{
    /// <summary>
    /// A card the user selects by tapping it. In single mode a tap selects it; in multiple mode a
    /// tap toggles it.
    /// </summary>
    public class SelectionCard : ContentCard
    {
        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(SelectionCard), false, defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((SelectionCard)bindable).UpdateSelection());

        public static readonly BindableProperty SelectionModeProperty =
            BindableProperty.Create(nameof(SelectionMode), typeof(CardSelectionModeEnum), typeof(SelectionCard), CardSelectionModeEnum.Single);

        public static readonly BindableProperty SelectedBorderColorProperty =
            BindableProperty.Create(nameof(SelectedBorderColor), typeof(Color), typeof(SelectionCard), Color.Accent, propertyChanged: (bindable, oldValue, newValue) => ((SelectionCard)bindable).UpdateSelection());

        public SelectionCard()
        {
            this.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(this.OnTapped) });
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

        private void OnTapped()
        {
            if (!this.IsEnabled)
            {
                return;
            }

            this.IsSelected = this.SelectionMode == CardSelectionModeEnum.Multiple ? !this.IsSelected : true;
        }

        private void UpdateSelection()
        {
            this.BorderColor = this.IsSelected ? this.SelectedBorderColor : Color.Default;
        }
    }
}
