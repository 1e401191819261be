/*
 * Defines a reusable confirmation view for Xamarin.Forms whose caption, image, info text,
 * alignments and two buttons (text, command and style) are configured through bindable properties.
 * Each property pairs a static BindableProperty field with a CLR wrapper that only forwards to
 * GetValue and SetValue, so XAML markup and data bindings can set values on the same backing
 * store. The constructor only loads the compiled XAML layout. Every property keeps its default
 * until a caller sets or binds it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls
{
    [ExcludeFromCodeCoverage]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConfirmationView : ContentView
    {
        #region BindableProperties

        /// <summary>
        /// Most fields here use BindingMode.TwoWay as the default mode, so a binding declared
        /// without an explicit mode also writes changes made on the view back to the bound source.
        /// </summary>
        public static readonly BindableProperty CaptionTextProperty =
            BindableProperty.Create(nameof(CaptionText), typeof(string), typeof(ConfirmationView), string.Empty, BindingMode.TwoWay);

        public static readonly BindableProperty CaptionTextAlignmentProperty =
           BindableProperty.Create(nameof(CaptionTextAlignment), typeof(TextAlignment), typeof(ConfirmationView), TextAlignment.Center, BindingMode.TwoWay);

        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(ConfirmationView), null, BindingMode.TwoWay);

        public static readonly BindableProperty PrimaryButtonTextProperty =
            BindableProperty.Create(nameof(PrimaryButtonText), typeof(string), typeof(ConfirmationView), string.Empty, BindingMode.TwoWay);

        public static readonly BindableProperty SecondaryButtonTextProperty =
            BindableProperty.Create(nameof(SecondaryButtonText), typeof(string), typeof(ConfirmationView), string.Empty, BindingMode.TwoWay);

        public static readonly BindableProperty PrimaryCommandProperty =
            BindableProperty.Create(nameof(PrimaryCommand), typeof(ICommand), typeof(ConfirmationView), null, BindingMode.TwoWay);

        public static readonly BindableProperty SecondaryCommandProperty =
            BindableProperty.Create(nameof(SecondaryCommand), typeof(ICommand), typeof(ConfirmationView), null, BindingMode.TwoWay);

        /// <summary>
        /// Defaults to true, so the secondary button setting is on unless a caller explicitly sets
        /// it to false.
        /// </summary>
        public static readonly BindableProperty HasSecondaryButtonProperty =
            BindableProperty.Create(nameof(HasSecondaryButton), typeof(bool), typeof(ConfirmationView), true, BindingMode.TwoWay);

        /// <summary>
        /// InfoText is the exception to the pattern: it defaults to null rather than string.Empty,
        /// and its default binding mode is OneWay, so changes flow only from the source to the
        /// view.
        /// </summary>
        public static readonly BindableProperty InfoTextProperty =
            BindableProperty.Create(nameof(InfoText), typeof(string), typeof(ConfirmationView), null, BindingMode.OneWay);

        public static readonly BindableProperty InfoTextAlignmentProperty =
            BindableProperty.Create(nameof(InfoTextAlignment), typeof(TextAlignment), typeof(ConfirmationView), TextAlignment.Center, BindingMode.TwoWay);

        /// <summary>
        /// Defaults to false, unlike HasSecondaryButton, so this flag stays off until it is set or
        /// bound.
        /// </summary>
        public static readonly BindableProperty DisplayContentProperty =
            BindableProperty.Create(nameof(DisplayContent), typeof(bool), typeof(ConfirmationView), false, BindingMode.TwoWay);

        /// <summary>
        /// No fixed style is stored as the default. The defaultValueCreator runs per instance on
        /// the first read that finds no set value, and it looks up the resource named
        /// "PrimaryButtonStyle" through Helper.ResourceLocalizer. The lookup therefore happens at
        /// runtime rather than when the type is initialised.
        /// </summary>
        public static readonly BindableProperty PrimaryButtonStyleProperty =
            BindableProperty.Create(nameof(PrimaryButtonStyle), typeof(Style), typeof(ConfirmationView), null, BindingMode.TwoWay, null, null, null, null, bindable => Helper.ResourceLocalizer.GetResourceByName("PrimaryButtonStyle"));

        /// <summary>
        /// Same lazy default as the primary style, but it looks up "SecondaryButtonStyle". Here the
        /// creator is passed as a named argument, while the primary style passes it by position.
        /// </summary>
        public static readonly BindableProperty SecondaryButtonStyleProperty =
            BindableProperty.Create(nameof(SecondaryButtonStyle), typeof(Style), typeof(ConfirmationView), null, BindingMode.TwoWay, null, null, null, null, defaultValueCreator: bindable => Helper.ResourceLocalizer.GetResourceByName("SecondaryButtonStyle"));

        /// <summary>
        /// The default is written as 176.0 rather than 176 because BindableProperty.Create checks
        /// that the default value matches the declared return type. An int literal boxed for a
        /// double property would make this static initializer throw.
        /// </summary>
        public static readonly BindableProperty ImageHeightProperty =
            BindableProperty.Create(nameof(ImageHeight), typeof(double), typeof(ConfirmationView), 176.0, BindingMode.TwoWay);

        public static readonly BindableProperty ImageWidthProperty =
            BindableProperty.Create(nameof(ImageWidth), typeof(double), typeof(ConfirmationView), 176.0, BindingMode.TwoWay);

        public static readonly BindableProperty ImageTextProperty =
            BindableProperty.Create(nameof(ImageText), typeof(string), typeof(ConfirmationView), "", BindingMode.TwoWay);

        /// <summary>
        /// CenterAndExpand is the default vertical layout option. Because LayoutOptions is a
        /// struct, the getter below unboxes the stored value.
        /// </summary>
        public static readonly BindableProperty ContentVerticalOptionProperty =
            BindableProperty.Create(nameof(ContentVerticalOption), typeof(LayoutOptions), typeof(ConfirmationView), LayoutOptions.CenterAndExpand, BindingMode.TwoWay);

        /// <summary>
        /// Wrappers must do nothing except call GetValue or SetValue. XAML and bindings reach the
        /// BindableProperty directly, so any extra logic placed in a setter would be skipped for
        /// those updates.
        /// </summary>
        public string CaptionText
        {
            get { return (string)GetValue(CaptionTextProperty); }
            set { SetValue(CaptionTextProperty, value); }
        }

        public TextAlignment CaptionTextAlignment
        {
            get { return (TextAlignment)GetValue(CaptionTextAlignmentProperty); }
            set { SetValue(CaptionTextAlignmentProperty, value); }
        }

        public TextAlignment InfoTextAlignment
        {
            get { return (TextAlignment)GetValue(InfoTextAlignmentProperty); }
            set { SetValue(InfoTextAlignmentProperty, value); }
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public string PrimaryButtonText
        {
            get { return (string)GetValue(PrimaryButtonTextProperty); }
            set { SetValue(PrimaryButtonTextProperty, value); }
        }

        public string SecondaryButtonText
        {
            get { return (string)GetValue(SecondaryButtonTextProperty); }
            set { SetValue(SecondaryButtonTextProperty, value); }
        }

        public ICommand PrimaryCommand
        {
            get { return (ICommand)GetValue(PrimaryCommandProperty); }
            set { SetValue(PrimaryCommandProperty, value); }
        }

        public ICommand SecondaryCommand
        {
            get { return (ICommand)GetValue(SecondaryCommandProperty); }
            set { SetValue(SecondaryCommandProperty, value); }
        }

        public bool HasSecondaryButton
        {
            get { return (bool)GetValue(HasSecondaryButtonProperty); }
            set { SetValue(HasSecondaryButtonProperty, value); }
        }

        public string InfoText
        {
            get { return (string)GetValue(InfoTextProperty); }
            set { SetValue(InfoTextProperty, value); }
        }

        public bool DisplayContent
        {
            get { return (bool)GetValue(DisplayContentProperty); }
            set { SetValue(DisplayContentProperty, value); }
        }

        public Style PrimaryButtonStyle
        {
            get { return (Style)GetValue(PrimaryButtonStyleProperty); }
            set { SetValue(PrimaryButtonStyleProperty, value); }
        }

        public Style SecondaryButtonStyle
        {
            get { return (Style)GetValue(SecondaryButtonStyleProperty); }
            set { SetValue(SecondaryButtonStyleProperty, value); }
        }

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public string ImageText
        {
            get { return (string)GetValue(ImageTextProperty); }
            set { SetValue(ImageTextProperty, value); }
        }
        public LayoutOptions ContentVerticalOption
        {
            get { return (LayoutOptions)GetValue(ContentVerticalOptionProperty); }
            set { SetValue(ContentVerticalOptionProperty, value); }
        }

        #endregion


        /// <summary>
        /// A parameterless constructor is needed so the view can be instantiated from XAML markup.
        /// </summary>
        public ConfirmationView()
        {
            // InitializeComponent loads the layout compiled at build time, as requested by the
            // XamlCompilation attribute. Property values set in markup on this view are applied
            // after the constructor returns.
            InitializeComponent();
        }

    }
}
