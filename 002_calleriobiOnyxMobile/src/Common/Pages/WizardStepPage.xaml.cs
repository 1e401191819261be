/*
 * Provides a Xamarin.Forms page for one wizard step. It exposes bindable properties for the
 * header, the forward button and the back button image. The back image depends on IsFirstStep: the
 * first step shows an exit icon and later steps show a back arrow. The hardware back button is
 * sent to the bound view model's StepBackwardsCommand instead of popping the page.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.XamlExtensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Common.Pages
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WizardStepPage
    {
        #region Bindable properties

        /// <summary>
        /// Bindings write through SetValue and skip the CLR setter, so the changed callback is what
        /// refreshes the back icon. The callback fires only on a real change from the default
        /// false.
        /// </summary>
        public static readonly BindableProperty IsFirstStepProperty =
            BindableProperty.Create(nameof(IsFirstStep),
                                    typeof(bool),
                                    typeof(WizardStepPage),
                                    propertyChanged: OnIsFirstStepPropertyChanged);

        public static readonly BindableProperty BackButtonSourceProperty =
            BindableProperty.Create(nameof(BackButtonSource),
                                    typeof(ImageSource),
                                    typeof(WizardStepPage));

        /// <summary>
        /// Defaults to an empty string, not null, so a bound label never gets null text.
        /// </summary>
        public static readonly BindableProperty GoForwardTextProperty =
            BindableProperty.Create(nameof(GoForwardText),
                                    typeof(string),
                                    typeof(WizardStepPage),
                                    string.Empty);

        public static readonly BindableProperty IsSmallTitleProperty =
            BindableProperty.Create(nameof(IsSmallTitle),
                                    typeof(bool),
                                    typeof(WizardStepPage));

        public static readonly BindableProperty HeaderTextAlignmentProperty =
            BindableProperty.Create(nameof(HeaderTextAlignment),
                                    typeof(TextAlignment),
                                    typeof(WizardStepPage),
                                    default(TextAlignment));

        /// <summary>
        /// Defaults to true, so forward stays enabled unless a binding turns it off.
        /// </summary>
        public static readonly BindableProperty CanGoForwardProperty =
            BindableProperty.Create(nameof(CanGoForward),
                                    typeof(bool),
                                    typeof(WizardStepPage),
                                    true);
        #endregion Bindable properties

        #region Properties

        public string GoForwardText
        {
            get => (string)GetValue(GoForwardTextProperty);
            set => SetValue(GoForwardTextProperty, value);
        }

        public bool IsSmallTitle
        {
            get => (bool)GetValue(IsSmallTitleProperty);
            set => SetValue(IsSmallTitleProperty, value);
        }

        public bool IsFirstStep
        {
            get => (bool)GetValue(IsFirstStepProperty);
            // Setting this in code runs SetValue, which raises the callback. The callback
            // re-enters this setter with the same value, so no second change notice fires, and the
            // icon is recomputed twice.
            set
            {
                SetValue(IsFirstStepProperty, value);
                SetBackButtonSource();
            }
        }

        public TextAlignment HeaderTextAlignment
        {
            get => (TextAlignment)GetValue(HeaderTextAlignmentProperty);
            set => SetValue(HeaderTextAlignmentProperty, value);
        }

        public ImageSource BackButtonSource
        {
            get => (ImageSource)GetValue(BackButtonSourceProperty);
            set => SetValue(BackButtonSourceProperty, value);
        }

        public bool CanGoForward
        {
            get => (bool)GetValue(CanGoForwardProperty);
            set => SetValue(CanGoForwardProperty, value);
        }

        #endregion Properties

        public WizardStepPage()
        {
            InitializeComponent();
            // IsFirstStep starts false and its callback fires only on change, so without this call
            // the back arrow would never be set on a page that stays at the default.
            SetBackButtonSource();
        }

        /// <summary>
        /// Returning true marks the press as handled, so the platform does not pop the page. If the
        /// binding context is not a WizardStepPageViewModel, the press does nothing.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is WizardStepPageViewModel viewModel)
            {
                viewModel.StepBackwardsCommand.Execute(null);
            }

            return true;
        }

        /// <summary>
        /// Routes binding-driven changes through the CLR setter, which refreshes the back icon.
        /// </summary>
        private static void OnIsFirstStepPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as WizardStepPage).IsFirstStep = (bool)newValue;
        }

        private void SetBackButtonSource()
        {
            string iconName;
            string iconFileName;
            if (IsFirstStep)
            {
                iconName = "ExitIcon";
                iconFileName = "ic_searchbar_exit";
            }
            else
            {
                iconName = "BackArrowIcon";
                iconFileName = "back_arrow";
            }

            // A themed image in the application resources wins. The local file below is used only
            // if the key is missing or holds something that is not an ImageSource.
            // Application.Current must be set when this runs.
            Application.Current.Resources.TryGetValue(iconName, out var imageSource);
            ImageSource result = null;
            if (imageSource is ImageSource source)
            {
                result = source;
            }

            if (result is null)
            {
                result = ImageSource.FromFile(AssetLocalizerExtension.ParseAssetName(iconFileName));
            }

            SetValue(BackButtonSourceProperty, result);
        }
    }
}
