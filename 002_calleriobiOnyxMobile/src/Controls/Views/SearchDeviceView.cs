/*
 * Shows a running activity indicator above a bold title and a sub title. Both labels are bound to
 * this view's own properties with the view as source, so they follow Title and SubTitle whatever
 * the BindingContext is.
 */
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Views
{
    /// <summary>
    /// Shown while searching for devices: an activity indicator with a title and a sub title.
    /// </summary>
    public class SearchDeviceView : ContentView
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(SearchDeviceView));

        public static readonly BindableProperty SubTitleProperty =
            BindableProperty.Create(nameof(SubTitle), typeof(string), typeof(SearchDeviceView));

        public SearchDeviceView()
        {
            var title = new Label { HorizontalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
            title.SetBinding(Label.TextProperty, new Binding(nameof(this.Title), source: this));
            var subTitle = new Label { HorizontalTextAlignment = TextAlignment.Center };
            subTitle.SetBinding(Label.TextProperty, new Binding(nameof(this.SubTitle), source: this));
            // IsRunning is a fixed true and not bound, so the indicator spins for as long as the
            // view is shown; stopping it means hiding the whole view.
            this.Content = new StackLayout { Children = { new ActivityIndicator { IsRunning = true }, title, subTitle } };
        }

        public string Title
        {
            get => (string)this.GetValue(TitleProperty);
            set => this.SetValue(TitleProperty, value);
        }

        public string SubTitle
        {
            get => (string)this.GetValue(SubTitleProperty);
            set => this.SetValue(SubTitleProperty, value);
        }
    }
}
