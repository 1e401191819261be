/*
 * Lays out a function card from bindable properties. The constructor builds an image row, the
 * name, the operation, a busy spinner, the busy text and a warning, and binds each of them to a
 * property of this view as the binding source. The card has no logic of its own: the page decides
 * what is busy and what is shown by setting IsBusy, BusyTextVisible and the text properties.
 */
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Components
{
    /// <summary>
    /// The content of a function card: the function's image, name and operation, an integration
    /// image and a warning; while busy the busy text replaces the operation.
    /// </summary>
    public class FunctionCardContent : ContentView
    {
        /// <summary>
        /// Each property here backs the CLR property of the same name below. The constructor binds
        /// the visible children to it with the card itself as the source, so the card can be filled
        /// from XAML or from view-model bindings.
        /// </summary>
        public static readonly BindableProperty FunctionImageProperty =
            BindableProperty.Create(nameof(FunctionImage), typeof(ImageSource), typeof(FunctionCardContent));

        public static readonly BindableProperty FunctionNameProperty =
            BindableProperty.Create(nameof(FunctionName), typeof(string), typeof(FunctionCardContent));

        public static readonly BindableProperty FunctionOperationNameProperty =
            BindableProperty.Create(nameof(FunctionOperationName), typeof(string), typeof(FunctionCardContent));

        public static readonly BindableProperty FunctionTypeProperty =
            BindableProperty.Create(nameof(FunctionType), typeof(object), typeof(FunctionCardContent));

        public static readonly BindableProperty IntegrationImageProperty =
            BindableProperty.Create(nameof(IntegrationImage), typeof(ImageSource), typeof(FunctionCardContent));

        /// <summary>
        /// IsBusy drives both whether the spinner runs and whether it is shown. When false, the
        /// spinner is hidden and takes no space in the stack.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(FunctionCardContent), false);

        public static readonly BindableProperty BusyTextProperty =
            BindableProperty.Create(nameof(BusyText), typeof(string), typeof(FunctionCardContent));

        /// <summary>
        /// The busy text's visibility follows this flag alone and is independent of IsBusy, so a
        /// page that wants the text only while busy must set both.
        /// </summary>
        public static readonly BindableProperty BusyTextVisibleProperty =
            BindableProperty.Create(nameof(BusyTextVisible), typeof(bool), typeof(FunctionCardContent), false);

        public static readonly BindableProperty WarningTextProperty =
            BindableProperty.Create(nameof(WarningText), typeof(string), typeof(FunctionCardContent));

        public static readonly BindableProperty IsTorredexProperty =
            BindableProperty.Create(nameof(IsTorredex), typeof(bool), typeof(FunctionCardContent), false);

        public static readonly BindableProperty IsSchuecoProperty =
            BindableProperty.Create(nameof(IsSchueco), typeof(bool), typeof(FunctionCardContent), false);

        public FunctionCardContent()
        {
            // The function image is 40 by 40 and start-aligned. The integration image below is 20
            // by 20 and end-aligned, so the two can share one grid cell without covering each
            // other.
            var image = new Image { HeightRequest = 40, WidthRequest = 40, HorizontalOptions = LayoutOptions.Start };
            image.SetBinding(Image.SourceProperty, new Binding(nameof(this.FunctionImage), source: this));
            var integration = new Image { HeightRequest = 20, WidthRequest = 20, HorizontalOptions = LayoutOptions.End };
            integration.SetBinding(Image.SourceProperty, new Binding(nameof(this.IntegrationImage), source: this));
            var name = new Label { FontAttributes = FontAttributes.Bold };
            name.SetBinding(Label.TextProperty, new Binding(nameof(this.FunctionName), source: this));
            // The operation label has no visibility binding, so it stays shown in every state,
            // busy or not.
            var operation = new Label();
            operation.SetBinding(Label.TextProperty, new Binding(nameof(this.FunctionOperationName), source: this));
            var busyText = new Label();
            busyText.SetBinding(Label.TextProperty, new Binding(nameof(this.BusyText), source: this));
            busyText.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(this.BusyTextVisible), source: this));
            // HeightRequest 16 keeps the spinner a small line in the stack rather than a large
            // indicator.
            var busy = new ActivityIndicator { HeightRequest = 16 };
            busy.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(this.IsBusy), source: this));
            busy.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(this.IsBusy), source: this));
            // The warning label has no visibility binding, so a null or empty WarningText leaves
            // an empty label in place.
            var warning = new Label();
            warning.SetBinding(Label.TextProperty, new Binding(nameof(this.WarningText), source: this));
            // The vertical order is image row, name, operation, spinner, busy text, warning. The
            // busy parts sit under the operation rather than in its place.
            this.Content = new StackLayout
            {
                Children =
                {
                    new Grid { Children = { image, integration } },
                    name,
                    operation,
                    busy,
                    busyText,
                    warning,
                },
            };
        }

        public ImageSource FunctionImage
        {
            get => (ImageSource)this.GetValue(FunctionImageProperty);
            set => this.SetValue(FunctionImageProperty, value);
        }

        public string FunctionName
        {
            get => (string)this.GetValue(FunctionNameProperty);
            set => this.SetValue(FunctionNameProperty, value);
        }

        public string FunctionOperationName
        {
            get => (string)this.GetValue(FunctionOperationNameProperty);
            set => this.SetValue(FunctionOperationNameProperty, value);
        }

        public object FunctionType
        {
            get => this.GetValue(FunctionTypeProperty);
            set => this.SetValue(FunctionTypeProperty, value);
        }

        public ImageSource IntegrationImage
        {
            get => (ImageSource)this.GetValue(IntegrationImageProperty);
            set => this.SetValue(IntegrationImageProperty, value);
        }

        public bool IsBusy
        {
            get => (bool)this.GetValue(IsBusyProperty);
            set => this.SetValue(IsBusyProperty, value);
        }

        public string BusyText
        {
            get => (string)this.GetValue(BusyTextProperty);
            set => this.SetValue(BusyTextProperty, value);
        }

        public bool BusyTextVisible
        {
            get => (bool)this.GetValue(BusyTextVisibleProperty);
            set => this.SetValue(BusyTextVisibleProperty, value);
        }

        public string WarningText
        {
            get => (string)this.GetValue(WarningTextProperty);
            set => this.SetValue(WarningTextProperty, value);
        }

        public bool IsTorredex
        {
            get => (bool)this.GetValue(IsTorredexProperty);
            set => this.SetValue(IsTorredexProperty, value);
        }

        public bool IsSchueco
        {
            get => (bool)this.GetValue(IsSchuecoProperty);
            set => this.SetValue(IsSchuecoProperty, value);
        }
    }
}
