/*
 * Shows an email-confirmation banner that switches between a narrow and a wide layout based on the
 * width it is given. It exposes four bindable properties. OnSizeAllocated sets three of them on
 * every size allocation, so outside values for those three last only until the next layout pass.
 * ResendEmailCommand is only stored and returned here.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Components
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailConfirmBanner
    {
        /// <summary>
        /// Widths at or below this value get the narrow layout. For example, width 500 gives a
        /// vertical stack and width 501 a horizontal one.
        /// </summary>
        private const int StylingWidthThreshold = 500;

        public EmailConfirmBanner()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The default matches the wide branch, so the banner starts horizontal until the first
        /// size allocation.
        /// </summary>
        public static readonly BindableProperty MainOrientationProperty =
            BindableProperty.Create(
                propertyName: "MainOrientation",
                returnType: typeof(StackOrientation),
                declaringType: typeof(EmailConfirmBanner),
                defaultValue: StackOrientation.Horizontal,
                defaultBindingMode: BindingMode.OneWay);

        public StackOrientation MainOrientation
        {
            get => (StackOrientation) GetValue(MainOrientationProperty);
            set => SetValue(MainOrientationProperty, value);
        }

        public static readonly BindableProperty ResendEmailHorizontalOptionsProperty =
            BindableProperty.Create(
                propertyName: "ResendEmailHorizontalOptions",
                returnType: typeof(LayoutOptions),
                declaringType: typeof(EmailConfirmBanner),
                defaultValue: LayoutOptions.EndAndExpand,
                defaultBindingMode: BindingMode.OneWay);

        public LayoutOptions ResendEmailHorizontalOptions
        {
            get => (LayoutOptions) GetValue(ResendEmailHorizontalOptionsProperty);
            set => SetValue(ResendEmailHorizontalOptionsProperty, value);
        }

        /// <summary>
        /// False by default, matching the wide branch until a narrow width arrives.
        /// </summary>
        public static readonly BindableProperty ShowShortConfirmYourEmailProperty =
            BindableProperty.Create(
                propertyName: "ShowShortConfirmYourEmail",
                returnType: typeof(bool),
                declaringType: typeof(EmailConfirmBanner),
                defaultValue: false,
                defaultBindingMode: BindingMode.OneWay);

        public bool ShowShortConfirmYourEmail
        {
            get => (bool) GetValue(ShowShortConfirmYourEmailProperty);
            set => SetValue(ShowShortConfirmYourEmailProperty, value);
        }

        /// <summary>
        /// Null until bound, so the banner holds no command by default.
        /// </summary>
        public static readonly BindableProperty ResendEmailCommandProperty =
            BindableProperty.Create(
                propertyName: "ResendEmailCommand",
                returnType: typeof(ICommand),
                declaringType: typeof(EmailConfirmBanner),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay);

        public ICommand ResendEmailCommand
        {
            get => (ICommand) GetValue(ResendEmailCommandProperty);
            set => SetValue(ResendEmailCommandProperty, value);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Calls the base handler first, then applies the width-dependent property values.
            base.OnSizeAllocated(width, height);

            // The comparison is inclusive, so exactly 500 counts as narrow.
            if (width <= StylingWidthThreshold)
            {
                // PHONE
                MainOrientation = StackOrientation.Vertical;
                ResendEmailHorizontalOptions = LayoutOptions.Center;
                ShowShortConfirmYourEmail = true;
            }
            else
            {
                // TABLET
                MainOrientation = StackOrientation.Horizontal;
                ResendEmailHorizontalOptions = LayoutOptions.EndAndExpand;
                ShowShortConfirmYourEmail = false;
            }
        }
    }
}
