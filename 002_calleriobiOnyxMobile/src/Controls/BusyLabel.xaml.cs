/*
 * A content view that shows one label, whose text switches between Text and BusyText depending on
 * IsBusy. Changes to IsBusy, Text or BusyText all go through UpdateLabel, which writes to the
 * label taken from the control template. Until OnApplyTemplate runs, that label field is null and
 * updates are skipped. OnApplyTemplate then does the first update, so values set earlier still
 * show. This code stores TextColor and FontSize but does not push them to the label.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls
{
    /// <summary>
    /// Control for displaying a busy indicator alongside a text.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusyLabel : ContentView
    {
        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(
                nameof(IsBusy),
                typeof(bool),
                typeof(BusyLabel),
                propertyChanged: OnIsBusyChanged);

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(
                nameof(Text),
                typeof(string),
                typeof(BusyLabel),
                propertyChanged: OnTextRelevantPropertyChanged);
        
        public static readonly BindableProperty BusyTextProperty =
            BindableProperty.Create(
                nameof(BusyText),
                typeof(string),
                typeof(BusyLabel),
                propertyChanged: OnTextRelevantPropertyChanged);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(
                nameof(TextColor),
                typeof(Color),
                typeof(BusyLabel));

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(
                nameof(FontSize), 
                typeof(double), 
                typeof(BusyLabel));

        private const string LabelKey = "Label";

        private Label label;

        private static void OnIsBusyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((BusyLabel) bindable).UpdateLabel();
        }

        /// <summary>
        /// Shared by Text and BusyText, since both only change which string UpdateLabel picks.
        /// </summary>
        private static void OnTextRelevantPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((BusyLabel) bindable).UpdateLabel();
        }

        private void UpdateLabel()
        {
            // Property changes can arrive before the template is applied. Skipping them is
            // harmless because OnApplyTemplate calls UpdateLabel afterwards.
            if (label == null)
            {
                return;
            }

            // BusyText wins only while busy and non-null. For example, IsBusy true with BusyText
            // null falls back to Text, so a missing busy text never replaces the label's text with
            // null.
            label.Text = IsBusy && BusyText != null
                ? BusyText
                : Text;
        }
        
        protected override void OnApplyTemplate()
        {
            // The template's element named by LabelKey must be a Label, or this cast throws.
            label = (Label) GetTemplateChild(LabelKey);

            UpdateLabel();

            base.OnApplyTemplate();
        }
        
        /// <summary>
        /// The converter lets XAML give named font sizes as well as plain numbers.
        /// </summary>
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get => (double) GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public Color TextColor
        {
            get => (Color) GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public string Text
        {
            get => (string) GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string BusyText
        {
            get => (string) GetValue(BusyTextProperty);
            set => SetValue(BusyTextProperty, value);
        }

        public bool IsBusy
        {
            get => (bool) GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }
        
        public BusyLabel()
        {
            InitializeComponent();
        }
    }
}
