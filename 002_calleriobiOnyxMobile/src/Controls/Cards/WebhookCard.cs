/*
 * Adds three bindable values to ContentCard (BorderWidth, HasTopRightIcon and TopRightIconSource)
 * and builds no content of its own; nothing in this class reads them.
 */
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Cards
{
    /// <summary>
    /// A card of a webhook, with a border of BorderWidth and an optional icon at the top right.
    /// </summary>
    public class WebhookCard : ContentCard
    {
        /// <summary>
        /// Defaults to 0, so a card whose BorderWidth is never set reports no width.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(WebhookCard), 0d);

        /// <summary>
        /// Defaults to false; TopRightIconSource has no default and stays null until it is set.
        /// </summary>
        public static readonly BindableProperty HasTopRightIconProperty =
            BindableProperty.Create(nameof(HasTopRightIcon), typeof(bool), typeof(WebhookCard), false);

        public static readonly BindableProperty TopRightIconSourceProperty =
            BindableProperty.Create(nameof(TopRightIconSource), typeof(ImageSource), typeof(WebhookCard));

        public double BorderWidth
        {
            get => (double)this.GetValue(BorderWidthProperty);
            set => this.SetValue(BorderWidthProperty, value);
        }

        public bool HasTopRightIcon
        {
            get => (bool)this.GetValue(HasTopRightIconProperty);
            set => this.SetValue(HasTopRightIconProperty, value);
        }

        public ImageSource TopRightIconSource
        {
            get => (ImageSource)this.GetValue(TopRightIconSourceProperty);
            set => this.SetValue(TopRightIconSourceProperty, value);
        }
    }
}
