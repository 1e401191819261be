/*
 * A page base class that supplies a templated header with a back button and a title that fades in
 * as content scrolls. The constructor fills the title colour, back icon and back command from
 * application resources or defaults, stores the starting title colour and hides the title. Scroll
 * events and changes to AnimateTitleScrolling both set the title's alpha through
 * ChangeTitleOpacity, which always starts again from the stored colour. Back presses go to the
 * header view when it handles back navigation; the default back command goes to the binding
 * context.
 */
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Controls.Animations;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Common.Pages
{
    public abstract partial class BaseEnhancedPage : BasePage, ICommandExecutionContext
    {
        /// <summary>
        /// Alpha bounds used as fade targets: 1 is a fully visible title, 0 a fully transparent
        /// one.
        /// </summary>
        private const int MaxAlpha = 1;
        private const int MinAlpha = 0;

        /// <summary>
        /// Cache for the template's "HeaderContent" element; stays null until the control template
        /// has been applied.
        /// </summary>
        private VisualElement headerTitleView;

        /// <summary>
        /// The title colour the page started with; the title's opacity is always applied to it.
        /// </summary>
        private Color textColor;

        /// <summary>
        /// A header is 70 units tall unless a page sets HeaderHeightRequest.
        /// </summary>
        public static readonly BindableProperty HeaderHeightRequestProperty = BindableProperty.Create(nameof(HeaderHeightRequest), typeof(double), typeof(TitlebarPage), 70d);

        public static readonly BindableProperty HeaderPaddingProperty = BindableProperty.Create(
            nameof(HeaderPadding), typeof(Thickness), typeof(Editor), new Thickness(0, 0, 0, 12));

        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.Create(nameof(HasBackButton), typeof(bool), typeof(TitlebarPage), true);

        public static readonly BindableProperty BackButtonSourceProperty = BindableProperty.Create(nameof(BackButtonSource), typeof(ImageSource), typeof(DetailPage), null);

        public static readonly BindableProperty BackCommandProperty = BindableProperty.Create(nameof(BackCommand), typeof(ICommand), typeof(TitlebarPage), null);

        public static readonly BindableProperty BackCommandParameterProperty = BindableProperty.Create(nameof(BackCommandParameter), typeof(object), typeof(TitlebarPage), null);

        public static readonly BindableProperty BackButtonTextProperty = BindableProperty.Create(nameof(BackButtonText), typeof(string), typeof(TitlebarPage), null);

        public static readonly BindableProperty TitleBackgroundColorProperty =
            BindableProperty.Create(nameof(TitleBackgroundColor), typeof(Color), typeof(DetailPage), Color.Transparent);

        public static readonly BindableProperty TitleColorProperty =
            BindableProperty.Create(nameof(TitleColor), typeof(Color), typeof(DetailPage));

        /// <summary>
        /// Defaults to true, so a page's title begins hidden and fades in only on scroll;
        /// AnimateTitleChanged runs on each change.
        /// </summary>
        public static readonly BindableProperty AnimateTitleScrollingProperty =
            BindableProperty.Create(nameof(AnimateTitleScrolling), typeof(bool), typeof(DetailPage), true, propertyChanged: AnimateTitleChanged);

        // We made this a protected property because subclasses need access to it.
        protected VisualElement HeaderTitleView
        {
            get
            {
                // If we don't have the header view set, then
                // grab it from the Xaml template
                if (this.headerTitleView == default)
                {
                    // The cast throws if "HeaderContent" is not a VisualElement; a null result is
                    // not cached, so later calls try the lookup again.
                    this.headerTitleView = (VisualElement)GetTemplateChild("HeaderContent");
                }

                return this.headerTitleView;
            }
        }

        public double HeaderHeightRequest
        {
            get { return (double)GetValue(HeaderHeightRequestProperty); }
            set { SetValue(HeaderHeightRequestProperty, value); }
        }

        public Thickness HeaderPadding
        {
            get { return (Thickness)GetValue(HeaderPaddingProperty); }
            set { SetValue(HeaderPaddingProperty, value); }
        }

        public bool HasBackButton
        {
            get { return (bool)GetValue(HasBackButtonProperty); }
            set { SetValue(HasBackButtonProperty, value); }
        }

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource BackButtonSource
        {
            get { return (ImageSource)GetValue(BackButtonSourceProperty); }
            set { SetValue(BackButtonSourceProperty, value); }
        }

        public ICommand BackCommand
        {
            get { return (ICommand)GetValue(BackCommandProperty); }
            set { SetValue(BackCommandProperty, value); }
        }

        public object BackCommandParameter
        {
            get { return GetValue(BackCommandParameterProperty); }
            set { SetValue(BackCommandParameterProperty, value); }
        }

        public string BackButtonText
        {
            get { return (string)GetValue(BackButtonTextProperty); }
            set { SetValue(BackButtonTextProperty, value); }
        }

        public Color TitleBackgroundColor
        {
            get { return (Color)GetValue(TitleBackgroundColorProperty); }
            set { SetValue(TitleBackgroundColorProperty, value); }
        }

        public Color TitleColor
        {
            get { return (Color)GetValue(TitleColorProperty); }
            set { SetValue(TitleColorProperty, value); }
        }

        public bool AnimateTitleScrolling
        {
            get { return (bool)GetValue(AnimateTitleScrollingProperty); }
            set { SetValue(AnimateTitleScrollingProperty, value); }
        }

        protected BaseEnhancedPage()
        {
            // Values from the application resources fill only properties still at their defaults;
            // the casts throw if those resources hold other types.
            if (this.TitleColor == default && Xamarin.Forms.Application.Current.Resources.TryGetValue("OnPrimaryColor", out object value))
            {
                this.TitleColor = (Color)value;
            }

            if (this.BackButtonSource == default && Xamarin.Forms.Application.Current.Resources.TryGetValue("BackArrowIcon", out object backButtonIcon))
            {
                this.BackButtonSource = (ImageSource)backButtonIcon;
            }

            if (this.BackCommand == null)
            {
                // The default back command does nothing unless the binding context implements
                // IBackNavigationAware.
                ICommand command = this.CreateCommand(
                    execute: () =>
                    {
                        if (BindingContext is IBackNavigationAware backNavigationAwarePageContent)
                            backNavigationAwarePageContent.OnBackButtonPressed();
                    });
                this.BackCommand = command;
            }

            // The colour is captured after the resource lookup, so any TitleColor set later is
            // replaced by the next ChangeTitleOpacity call.
            this.textColor = this.TitleColor;
            // The title starts transparent, whatever AnimateTitleScrolling is set to.
            this.ChangeTitleOpacity(0);

        }

        /// <summary>
        /// Turning the animation on hides the title; turning it off shows it in full. Nothing
        /// changes while TitleColor is still default.
        /// </summary>
        protected static void AnimateTitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is BaseEnhancedPage page)
            {
                if (page.TitleColor != default)
                {
                    if ((bool)newValue)
                    {
                        page.ChangeTitleOpacity(MinAlpha);
                    }
                    else
                    {
                        page.ChangeTitleOpacity(MaxAlpha);
                    }
                }
            }
        }

        /// <summary>
        /// Scales the stored colour's alpha, not the current one, so fades do not build on each
        /// other; a stored alpha of 1 with alpha 0.5 gives 0.5.
        /// </summary>
        protected void ChangeTitleOpacity(double alpha)
        {
            this.TitleColor = this.textColor.MultiplyAlpha(alpha);
        }

        /// <summary>
        /// Does nothing when the animation is off or the header template child is missing.
        /// </summary>
        protected void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            if (!this.AnimateTitleScrolling || this.HeaderTitleView == default)
            {
                return;
            }

            // The fade runs from the title's current alpha to its target. For example, with a
            // header 80 high, ScrollY 120 gives a target of 1 and ScrollY 40 gives a target of 0.
            var titleFadeOutAnimation = TextFadeOutAnimation.CreateAnimation(
            this.TitleColor.A,
            e.ScrollY > this.HeaderTitleView.Height ? MaxAlpha : MinAlpha,
            this.ChangeTitleOpacity);

            if (titleFadeOutAnimation != default)
            {
                TextFadeOutAnimation.AbortAnimation(this, titleFadeOutAnimation);
            }
        }

        /// <summary>
        /// The header view takes the back press when it implements IBackNavigationAware; otherwise
        /// the base page handles it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (HeaderTitleView is IBackNavigationAware headerView)
                headerView.OnBackButtonPressed();
            else
                base.OnBackButtonPressed();
            // Returning true marks the hardware back press as handled in both cases, so
            // Xamarin.Forms does not also pop the page itself.
            return true;
        }
    }
}
