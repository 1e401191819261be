/*
 * A vertical stack of an image, an activity indicator and three centered labels, each bound to one
 * of this view's own bindable properties with the view itself as binding source. Setting a
 * property on the view, in code or by a binding from a page, updates the matching child at once,
 * whatever the view's BindingContext is. IsBusy both starts and shows the indicator, so while it
 * is false the indicator takes no room in the stack.
 */
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Views
{
    /// <summary>
    /// Shows the progress of a step: an image, a title, a sub title and a progress text, with an
    /// activity indicator while busy.
    /// </summary>
    public class ProgressDetailView : ContentView
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(ProgressDetailView));

        public static readonly BindableProperty SubTitleProperty =
            BindableProperty.Create(nameof(SubTitle), typeof(string), typeof(ProgressDetailView));

        public static readonly BindableProperty ProgressImageProperty =
            BindableProperty.Create(nameof(ProgressImage), typeof(ImageSource), typeof(ProgressDetailView));

        public static readonly BindableProperty ProgressTextProperty =
            BindableProperty.Create(nameof(ProgressText), typeof(string), typeof(ProgressDetailView));

        /// <summary>
        /// Defaults to false, so the indicator is hidden and stopped until a caller sets it.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(ProgressDetailView), false);

        public ProgressDetailView()
        {
            var image = new Image { HeightRequest = 120, HorizontalOptions = LayoutOptions.Center };
            // source: this ties the binding to the view and not to its BindingContext, so a page's
            // view model set as context does not redirect the child bindings.
            image.SetBinding(Image.SourceProperty, new Binding(nameof(this.ProgressImage), source: this));
            var busy = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center };
            busy.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(this.IsBusy), source: this));
            // IsVisible follows IsBusy too, because without it a stopped indicator would still
            // take its place in the stack between the image and the title.
            busy.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(this.IsBusy), source: this));
            var title = new Label { HorizontalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
            title.SetBinding(Label.TextProperty, new Binding(nameof(this.Title), source: this));
            var subTitle = new Label { HorizontalTextAlignment = TextAlignment.Center };
            subTitle.SetBinding(Label.TextProperty, new Binding(nameof(this.SubTitle), source: this));
            var progress = new Label { HorizontalTextAlignment = TextAlignment.Center };
            progress.SetBinding(Label.TextProperty, new Binding(nameof(this.ProgressText), source: this));
            // Children order is the top-to-bottom display order: image, indicator, title, sub
            // title, progress text.
            this.Content = new StackLayout { Children = { image, busy, title, subTitle, progress } };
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

        public ImageSource ProgressImage
        {
            get => (ImageSource)this.GetValue(ProgressImageProperty);
            set => this.SetValue(ProgressImageProperty, value);
        }

        public string ProgressText
        {
            get => (string)this.GetValue(ProgressTextProperty);
            set => this.SetValue(ProgressTextProperty, value);
        }

        public bool IsBusy
        {
            get => (bool)this.GetValue(IsBusyProperty);
            set => this.SetValue(IsBusyProperty, value);
        }
    }
}
