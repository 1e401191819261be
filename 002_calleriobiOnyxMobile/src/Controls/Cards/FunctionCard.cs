/*
 * Adds an IsBusy check in front of ClickCard's tap handling and holds a LongPressCommand value.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Cards
{
    /// <summary>
    /// A click card of a device function; a long press runs LongPressCommand. While busy it ignores
    /// taps.
    /// </summary>
    public class FunctionCard : ClickCard
    {
        /// <summary>
        /// Defaults to false, so a card whose IsBusy is never set behaves like a plain ClickCard.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(FunctionCard), false);

        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.Create(nameof(LongPressCommand), typeof(ICommand), typeof(FunctionCard));

        public bool IsBusy
        {
            get => (bool)this.GetValue(IsBusyProperty);
            set => this.SetValue(IsBusyProperty, value);
        }

        public ICommand LongPressCommand
        {
            get => (ICommand)this.GetValue(LongPressCommandProperty);
            set => this.SetValue(LongPressCommandProperty, value);
        }

        protected override void OnTapped()
        {
            // Checked before the base runs, so a busy card neither dims nor consults CanExecute;
            // turning IsBusy on does not stop a command that is already running.
            if (!this.IsBusy)
            {
                base.OnTapped();
            }
        }
    }
}
