/*
 * Builds the comfort-mode upgrade page in code rather than XAML. InitializeComponent sets the
 * header values, attaches the footer from CreateFooter and sets the content from
 * CreateMainContent. The footer holds two stacks whose visibility is bound to IsAfterOnboarding
 * and IsBeforeOnboarding, and each stack offers buttons or tappable labels bound to commands by
 * name. The main content places a logo over a rounded card that holds a bound title, a feature
 * comparison grid and a further-information link. Styles, colours and images come from application
 * resources through GetResource, and fixed texts come from Translate.
 */
using callerio.biOnyx.Mobile.Controls.Chips;
using callerio.biOnyx.Mobile.XamlExtensions;
using FluentValidation;
using FluentValidation.Results;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.AppIntro
{
    public partial class UpgradeToComfortModePage : Common.Pages.TitlebarPage
    {
        #region Methods

        /// <summary>
        /// The header height of 40 and zero padding are written through the base page's bindable
        /// properties. The footer goes in through FooterProperty rather than a CLR property.
        /// </summary>
        private void InitializeComponent()
        {
            BackButtonSource = GetResource<ImageSource>("ExitIcon");
            SetValue(Common.Pages.BaseEnhancedPage.HeaderHeightRequestProperty, 40d);
            SetValue(Common.Pages.BaseEnhancedPage.HeaderPaddingProperty, new Thickness(0, 0, 0, 0));

            SetValue(Common.Pages.TitlebarPage.FooterProperty, CreateFooter());
            Content = CreateMainContent();
        }

        private static View CreateFooter()
        {
            var afterOnboardingLayout = new StackLayout
            {
                Margin = new Thickness(12, 0, 12, 12),
                Spacing = 10
            };
            // Visibility depends only on the bound flag, so if IsAfterOnboarding and
            // IsBeforeOnboarding were both true, both stacks would show, one above the other.
            afterOnboardingLayout.SetBinding(VisualElement.IsVisibleProperty, "IsAfterOnboarding");

            var signInLabel = new Label
            {
                Padding = new Thickness(0, 20, 0, 20),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = GetResource<Style>("UnderlinedTextLabelStyle"),
                Text = Translate("AlreadyBionyxAccount"),
                VerticalOptions = LayoutOptions.End
            };
            // A Label has no Command of its own, so a tap recognizer with a bound Command makes
            // the label act as a link.
            var signInTap = new TapGestureRecognizer();
            signInTap.SetBinding(TapGestureRecognizer.CommandProperty, "ComfortModeSignInCommand");
            signInLabel.GestureRecognizers.Add(signInTap);
            afterOnboardingLayout.Children.Add(signInLabel);

            afterOnboardingLayout.Children.Add(CreateFooterButton("ComfortModeSignUpCommand", "PrimaryButtonStyle", "SignUp"));

            var beforeOnboardingLayout = new StackLayout
            {
                Margin = new Thickness(12, 0, 12, 12),
                Spacing = 10
            };
            beforeOnboardingLayout.SetBinding(VisualElement.IsVisibleProperty, "IsBeforeOnboarding");
            beforeOnboardingLayout.Children.Add(CreateFooterButton("SwitchToPlusmodeCommand", "SecondaryButtonStyle", "StartInPlusMode"));
            beforeOnboardingLayout.Children.Add(CreateFooterButton("ContinueInLocalmodeCommand", "PrimaryButtonStyle", "ContinueInLocalmode"));

            var footer = new StackLayout();
            footer.Children.Add(afterOnboardingLayout);
            footer.Children.Add(beforeOnboardingLayout);
            return footer;
        }

        /// <summary>
        /// The command path is resolved against the binding context the button inherits from the
        /// page. A missing style key gives a null Style, which leaves the button with its default
        /// look.
        /// </summary>
        private static Button CreateFooterButton(string commandPath, string styleKey, string textKey)
        {
            var button = new Button
            {
                HorizontalOptions = LayoutOptions.Fill,
                Style = GetResource<Style>(styleKey),
                Text = Translate(textKey)
            };
            button.SetBinding(Button.CommandProperty, commandPath);
            return button;
        }

        private static View CreateMainContent()
        {
            var cardLayout = new StackLayout();

            var titleLabel = new Label
            {
                Margin = new Thickness(0, 34, 0, 12),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = GetResource<Style>("LargeBoldTextStyle"),
                TextColor = GetResource<Color>("OnNotescreenColor")
            };
            // The title is bound, while every other text on the page is translated once when the
            // view is built.
            titleLabel.SetBinding(Label.TextProperty, "TitleText");
            cardLayout.Children.Add(titleLabel);

            cardLayout.Children.Add(CreateFeatureGrid());

            var furtherInformationLabel = new Label
            {
                Padding = new Thickness(0, 18, 0, 18),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = GetResource<Style>("UnderlinedTextLabelStyle"),
                Text = Translate("FurtherInformation"),
                TextColor = GetResource<Color>("OnNotescreenColor")
            };
            var furtherInformationTap = new TapGestureRecognizer();
            furtherInformationTap.SetBinding(TapGestureRecognizer.CommandProperty, "FurtherInformationCommand");
            furtherInformationLabel.GestureRecognizers.Add(furtherInformationTap);
            cardLayout.Children.Add(furtherInformationLabel);

            var card = new Frame
            {
                Margin = new Thickness(0, 48, 0, 0),
                BackgroundColor = GetResource<Color>("SurfaceDarkColor"),
                CornerRadius = 24f,
                HasShadow = false,
                Content = cardLayout
            };
            // X is proportional and 0, so the card starts at the left edge. Width is proportional
            // and 1, so it spans the full layout width. Y (0) and height (550) are in absolute
            // units. The 48 top margin moves the card down, and this lets the logo at y 0 overlap
            // its upper edge.
            AbsoluteLayout.SetLayoutBounds(card, new Rectangle(0, 0, 1, 550));
            AbsoluteLayout.SetLayoutFlags(card, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.WidthProportional);

            var logo = new Image
            {
                Source = GetResource<ImageSource>("BionyxLogoBorder")
            };
            // With a proportional X of 0.5, the x position is (parentWidth − logoWidth) × 0.5. For
            // example, a 400-wide layout and a 100-wide logo put it at x 150, which centres it.
            // AutoSize sizes the logo to its image.
            AbsoluteLayout.SetLayoutBounds(logo, new Rectangle(0.5, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(logo, AbsoluteLayoutFlags.PositionProportional);

            var absoluteLayout = new AbsoluteLayout();
            // The logo is added after the card, so it draws on top of the card where they overlap.
            absoluteLayout.Children.Add(card);
            absoluteLayout.Children.Add(logo);

            var mainLayout = new StackLayout
            {
                Style = GetResource<Style>("MainStackLayoutStyle")
            };
            mainLayout.Children.Add(absoluteLayout);
            return mainLayout;
        }

        private static Grid CreateFeatureGrid()
        {
            var grid = new Grid();
            // Row 0 holds the two mode chips and rows 1–5 hold the features, at 36 units each (216
            // total). Column 0 is fixed at 168 for the labels, and the two star columns split the
            // remaining width equally.
            for (int row = 0; row < 6; row++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = 36 });
            }
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 168 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Grid.Children.Add takes the column before the row, so this chip goes in column 1,
            // row 0.
            grid.Children.Add(new LocalModeChip
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            }, 1, 0);
            grid.Children.Add(new ComfortModeChip
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            }, 2, 0);

            // The local-mode column shows CheckIcon only for base functions and CheckMinus for the
            // other four rows. The comfort-mode column shows CheckIcon in every row.
            AddFeatureRow(grid, 1, "BaseFunctions", "CheckIcon", "CheckIcon");
            AddFeatureRow(grid, 2, "RemoteOpen", "CheckMinus", "CheckIcon");
            AddFeatureRow(grid, 3, "FingerSync", "CheckMinus", "CheckIcon");
            AddFeatureRow(grid, 4, "UpTo5Fingerprints", "CheckMinus", "CheckIcon");
            AddFeatureRow(grid, 5, "SmartHomeConnectivity", "CheckMinus", "CheckIcon");

            return grid;
        }

        /// <summary>
        /// Puts the translated label in column 0 and the two icons in columns 1 and 2 of the given
        /// row.
        /// </summary>
        private static void AddFeatureRow(Grid grid, int row, string textKey, string localModeIconKey, string comfortModeIconKey)
        {
            grid.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                Style = GetResource<Style>("SmallTextStyle"),
                Text = Translate(textKey),
                TextColor = GetResource<Color>("OnNotescreenColor"),
                VerticalOptions = LayoutOptions.Center
            }, 0, row);
            grid.Children.Add(CreateFeatureIcon(localModeIconKey), 1, row);
            grid.Children.Add(CreateFeatureIcon(comfortModeIconKey), 2, row);
        }

        private static Image CreateFeatureIcon(string iconKey)
        {
            return new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                Source = GetResource<ImageSource>(iconKey),
                VerticalOptions = LayoutOptions.Center
            };
        }

        private static T GetResource<T>(string key)
        {
            // Returns default(T) when there is no current Application, when the key is missing, or
            // when the stored value is not a T. That gives null for Style and ImageSource, and the
            // default struct value for Color.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) && value is T typedValue)
            {
                return typedValue;
            }
            return default;
        }

        private static string Translate(string key)
        {
            // ProvideValue gets a null service provider, and the result is cast to string. The
            // text is fixed when the element is built, so it changes only if the page is built
            // again.
            return (string)((IMarkupExtension)new TranslateExtension { Key = key }).ProvideValue(null);
        }

        #endregion
    }
}
