// Stands in for XF.Material's XF.Material.Forms.UI.MaterialTextField: a Forms view (no renderer)
// holding an Entry that shows and edits Text, and a label with the error text while HasError.
using Xamarin.Forms;

namespace XF.Material.Forms.UI
{
    /// <summary>
    /// A text field with a floating placeholder, an underline and an error text. The text is
    /// edited in an inner <see cref="Entry"/> bound two ways to <see cref="Text"/>; below it a
    /// label shows <see cref="ErrorText"/> while <see cref="HasError"/> is set.
    /// </summary>
    public class MaterialTextField : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(MaterialTextField), null, BindingMode.TwoWay);

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(
            nameof(Placeholder), typeof(string), typeof(MaterialTextField), null);

        public static readonly BindableProperty ErrorTextProperty = BindableProperty.Create(
            nameof(ErrorText), typeof(string), typeof(MaterialTextField), null);

        public static readonly BindableProperty HasErrorProperty = BindableProperty.Create(
            nameof(HasError), typeof(bool), typeof(MaterialTextField), false);

        /// <summary>
        /// In this stub, this property and every one below it except InputType, ErrorColor and
        /// MaxLength is only stored and never read, whereas XF.Material's own field applies its
        /// font, colours, underline, floating placeholder, error icon and helper text to what it
        /// draws.
        /// </summary>
        public static readonly BindableProperty TextFontSizeProperty = BindableProperty.Create(
            nameof(TextFontSize), typeof(double), typeof(MaterialTextField), 16d);

        public static readonly BindableProperty TextFontFamilyProperty = BindableProperty.Create(
            nameof(TextFontFamily), typeof(string), typeof(MaterialTextField), null);

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            nameof(TextColor), typeof(Color), typeof(MaterialTextField), Color.Default);

        public static readonly BindableProperty InputTypeProperty = BindableProperty.Create(
            nameof(InputType), typeof(MaterialTextFieldInputType), typeof(MaterialTextField), MaterialTextFieldInputType.Default);

        public static readonly BindableProperty AlwaysShowUnderlineProperty = BindableProperty.Create(
            nameof(AlwaysShowUnderline), typeof(bool), typeof(MaterialTextField), false);

        public static readonly BindableProperty ErrorColorProperty = BindableProperty.Create(
            nameof(ErrorColor), typeof(Color), typeof(MaterialTextField), Color.Default);

        public static readonly BindableProperty ErrorIconProperty = BindableProperty.Create(
            nameof(ErrorIcon), typeof(ImageSource), typeof(MaterialTextField), null);

        public static readonly BindableProperty FloatingPlaceholderColorProperty = BindableProperty.Create(
            nameof(FloatingPlaceholderColor), typeof(Color), typeof(MaterialTextField), Color.Default);

        public static readonly BindableProperty FloatingPlaceholderEnabledProperty = BindableProperty.Create(
            nameof(FloatingPlaceholderEnabled), typeof(bool), typeof(MaterialTextField), true);

        public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create(
            nameof(PlaceholderColor), typeof(Color), typeof(MaterialTextField), Color.Default);

        public static readonly BindableProperty TintColorProperty = BindableProperty.Create(
            nameof(TintColor), typeof(Color), typeof(MaterialTextField), Color.Default);

        public static readonly BindableProperty UnderlineColorProperty = BindableProperty.Create(
            nameof(UnderlineColor), typeof(Color), typeof(MaterialTextField), Color.Default);

        public static readonly BindableProperty HelperTextProperty = BindableProperty.Create(
            nameof(HelperText), typeof(string), typeof(MaterialTextField), null);

        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(
            nameof(MaxLength), typeof(int), typeof(MaterialTextField), int.MaxValue);

        public MaterialTextField()
        {
            var entry = new Entry { BindingContext = this };
            entry.SetBinding(Entry.TextProperty, nameof(Text), BindingMode.TwoWay);
            entry.SetBinding(Entry.PlaceholderProperty, nameof(Placeholder));
            entry.SetBinding(Entry.MaxLengthProperty, nameof(MaxLength));
            // Only the password flag follows InputType in this stub, so the entry keeps its
            // default keyboard for every type, whereas XF.Material also chooses a keyboard from
            // it, such as a numeric one for Numeric.
            entry.SetBinding(Entry.IsPasswordProperty, nameof(InputType), converter: new PasswordInputTypeConverter());
            entry.Focused += (s, e) => this.OnFocusChanged(true);
            entry.Unfocused += (s, e) => this.OnFocusChanged(false);
            var errorLabel = new Label { BindingContext = this };
            errorLabel.SetBinding(Label.TextProperty, nameof(ErrorText));
            errorLabel.SetBinding(IsVisibleProperty, nameof(HasError));
            errorLabel.SetBinding(Label.TextColorProperty, nameof(ErrorColor));
            this.Entry = entry;
            this.Content = new StackLayout { Spacing = 0, Children = { entry, errorLabel } };
        }

        /// <summary>Gets the inner entry that edits <see cref="Text"/>.</summary>
        public Entry Entry { get; }

        public string Text
        {
            get => (string)this.GetValue(TextProperty);
            set => this.SetValue(TextProperty, value);
        }

        public string Placeholder
        {
            get => (string)this.GetValue(PlaceholderProperty);
            set => this.SetValue(PlaceholderProperty, value);
        }

        public string ErrorText
        {
            get => (string)this.GetValue(ErrorTextProperty);
            set => this.SetValue(ErrorTextProperty, value);
        }

        public bool HasError
        {
            get => (bool)this.GetValue(HasErrorProperty);
            set => this.SetValue(HasErrorProperty, value);
        }

        public double TextFontSize
        {
            get => (double)this.GetValue(TextFontSizeProperty);
            set => this.SetValue(TextFontSizeProperty, value);
        }

        public string TextFontFamily
        {
            get => (string)this.GetValue(TextFontFamilyProperty);
            set => this.SetValue(TextFontFamilyProperty, value);
        }

        public Color TextColor
        {
            get => (Color)this.GetValue(TextColorProperty);
            set => this.SetValue(TextColorProperty, value);
        }

        public MaterialTextFieldInputType InputType
        {
            get => (MaterialTextFieldInputType)this.GetValue(InputTypeProperty);
            set => this.SetValue(InputTypeProperty, value);
        }

        public bool AlwaysShowUnderline
        {
            get => (bool)this.GetValue(AlwaysShowUnderlineProperty);
            set => this.SetValue(AlwaysShowUnderlineProperty, value);
        }

        public Color ErrorColor
        {
            get => (Color)this.GetValue(ErrorColorProperty);
            set => this.SetValue(ErrorColorProperty, value);
        }

        public ImageSource ErrorIcon
        {
            get => (ImageSource)this.GetValue(ErrorIconProperty);
            set => this.SetValue(ErrorIconProperty, value);
        }

        public Color FloatingPlaceholderColor
        {
            get => (Color)this.GetValue(FloatingPlaceholderColorProperty);
            set => this.SetValue(FloatingPlaceholderColorProperty, value);
        }

        public bool FloatingPlaceholderEnabled
        {
            get => (bool)this.GetValue(FloatingPlaceholderEnabledProperty);
            set => this.SetValue(FloatingPlaceholderEnabledProperty, value);
        }

        public Color PlaceholderColor
        {
            get => (Color)this.GetValue(PlaceholderColorProperty);
            set => this.SetValue(PlaceholderColorProperty, value);
        }

        public Color TintColor
        {
            get => (Color)this.GetValue(TintColorProperty);
            set => this.SetValue(TintColorProperty, value);
        }

        public Color UnderlineColor
        {
            get => (Color)this.GetValue(UnderlineColorProperty);
            set => this.SetValue(UnderlineColorProperty, value);
        }

        public string HelperText
        {
            get => (string)this.GetValue(HelperTextProperty);
            set => this.SetValue(HelperTextProperty, value);
        }

        public int MaxLength
        {
            get => (int)this.GetValue(MaxLengthProperty);
            set => this.SetValue(MaxLengthProperty, value);
        }

        /// <summary>Passes the inner entry's focus on to this field's Focused/Unfocused events.</summary>
        private void OnFocusChanged(bool focused)
        {
            ((IElementController)this).SetValueFromRenderer(IsFocusedPropertyKey, focused);
        }

        private sealed class PasswordInputTypeConverter : IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return value is MaterialTextFieldInputType t
                    && (t == MaterialTextFieldInputType.Password || t == MaterialTextFieldInputType.NumericPassword);
            }

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new System.NotSupportedException();
            }
        }
    }
}
