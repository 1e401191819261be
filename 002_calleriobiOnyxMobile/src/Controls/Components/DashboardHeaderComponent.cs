/*
 * Builds the dashboard header in code. The constructor creates each child view and binds it to one
 * of the bindable properties declared below, with the component itself as the binding source, so a
 * page sets or binds only those properties and never reaches the children. Taps on the profile
 * image, bell, right-hand button and banner reach their commands through bound tap recognizers.
 * The search bar is the one child with logic of its own: a PropertyChanged handler decides when it
 * is visible, and a TextChanged handler passes each edit to SearchCommand.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Controls.Components
{
    /// <summary>
    /// The header of the dashboard tabs: the profile image (opens the settings), the location name,
    /// the notification bell, an optional right-hand button, the tab's title, an optional search
    /// field, and the account banner.
    /// </summary>
    public class DashboardHeaderComponent : ContentView
    {
        /// <summary>
        /// Each property here backs the CLR property of the same name further down. Its default
        /// value is what a page gets when it neither sets nor binds the property, and the child
        /// bound to it shows that default from construction on.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(DashboardHeaderComponent));

        public static readonly BindableProperty LocationNameProperty =
            BindableProperty.Create(nameof(LocationName), typeof(string), typeof(DashboardHeaderComponent));

        public static readonly BindableProperty ProfileImageProperty =
            BindableProperty.Create(nameof(ProfileImage), typeof(ImageSource), typeof(DashboardHeaderComponent));

        public static readonly BindableProperty ProfileImageTapCommandProperty =
            BindableProperty.Create(nameof(ProfileImageTapCommand), typeof(ICommand), typeof(DashboardHeaderComponent));

        /// <summary>
        /// Defaults to false, so until a page says otherwise the bell is drawn with
        /// FontAttributes.None by the converter at the end of the class.
        /// </summary>
        public static readonly BindableProperty IsNotificationAvailableProperty =
            BindableProperty.Create(nameof(IsNotificationAvailable), typeof(bool), typeof(DashboardHeaderComponent), false);

        public static readonly BindableProperty OpenNotificationsCommandProperty =
            BindableProperty.Create(nameof(OpenNotificationsCommand), typeof(ICommand), typeof(DashboardHeaderComponent));

        /// <summary>
        /// Defaults to true, so the bell is visible on any header that never binds this property.
        /// </summary>
        public static readonly BindableProperty IsComfortModeProperty =
            BindableProperty.Create(nameof(IsComfortMode), typeof(bool), typeof(DashboardHeaderComponent), true);

        public static readonly BindableProperty IsRightHandSideButtonVisibleProperty =
            BindableProperty.Create(nameof(IsRightHandSideButtonVisible), typeof(bool), typeof(DashboardHeaderComponent), false);

        public static readonly BindableProperty RightHandSideButtonCommandProperty =
            BindableProperty.Create(nameof(RightHandSideButtonCommand), typeof(ICommand), typeof(DashboardHeaderComponent));

        public static readonly BindableProperty RightHandSideButtonImageSourceProperty =
            BindableProperty.Create(nameof(RightHandSideButtonImageSource), typeof(ImageSource), typeof(DashboardHeaderComponent));

        /// <summary>
        /// Defaults to true, but true alone does not show the search field: the PropertyChanged
        /// handler in the constructor also requires a non-null SearchCommand.
        /// </summary>
        public static readonly BindableProperty IsSearchbarVisibleProperty =
            BindableProperty.Create(nameof(IsSearchbarVisible), typeof(bool), typeof(DashboardHeaderComponent), true);

        /// <summary>
        /// Two-way by default, so a page binding SearchText to a view model property receives what
        /// the user types without having to ask for TwoWay itself.
        /// </summary>
        public static readonly BindableProperty SearchTextProperty =
            BindableProperty.Create(nameof(SearchText), typeof(string), typeof(DashboardHeaderComponent), default(string), defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty SearchTextPlaceholderProperty =
            BindableProperty.Create(nameof(SearchTextPlaceholder), typeof(string), typeof(DashboardHeaderComponent));

        public static readonly BindableProperty SearchCommandProperty =
            BindableProperty.Create(nameof(SearchCommand), typeof(ICommand), typeof(DashboardHeaderComponent));

        /// <summary>
        /// Color.Default leaves the banner background to the platform until a page sets a colour.
        /// </summary>
        public static readonly BindableProperty AccountInformationBackgroundColorProperty =
            BindableProperty.Create(nameof(AccountInformationBackgroundColor), typeof(Color), typeof(DashboardHeaderComponent), Color.Default);

        public static readonly BindableProperty AccountInformationTextColorProperty =
            BindableProperty.Create(nameof(AccountInformationTextColor), typeof(Color), typeof(DashboardHeaderComponent), Color.Default);

        /// <summary>
        /// Defaults to false, so the banner takes no space until a page turns it on.
        /// </summary>
        public static readonly BindableProperty AccountInformationIsTabBannerVisibleProperty =
            BindableProperty.Create(nameof(AccountInformationIsTabBannerVisible), typeof(bool), typeof(DashboardHeaderComponent), false);

        public static readonly BindableProperty AccountInformationTabBannerTextProperty =
            BindableProperty.Create(nameof(AccountInformationTabBannerText), typeof(string), typeof(DashboardHeaderComponent));

        public static readonly BindableProperty AccountInformationTabBannerImageSourceProperty =
            BindableProperty.Create(nameof(AccountInformationTabBannerImageSource), typeof(ImageSource), typeof(DashboardHeaderComponent));

        public static readonly BindableProperty AccountInformationTabBannerTappedCommandProperty =
            BindableProperty.Create(nameof(AccountInformationTabBannerTappedCommand), typeof(ICommand), typeof(DashboardHeaderComponent));

        public DashboardHeaderComponent()
        {
            // The profile image is fixed at 40 by 40. Its tap reaches ProfileImageTapCommand
            // through a binding rather than a copied value, so a command set after construction is
            // still the one that runs.
            var profile = new Image { HeightRequest = 40, WidthRequest = 40, VerticalOptions = LayoutOptions.Center };
            profile.SetBinding(Image.SourceProperty, new Binding(nameof(this.ProfileImage), source: this));
            profile.GestureRecognizers.Add(CreateTap(nameof(this.ProfileImageTapCommand), this));
            // FillAndExpand makes the location label take the row's spare width, which pushes the
            // right-hand button and the bell to the far end of the row.
            var location = new Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            location.SetBinding(Label.TextProperty, new Binding(nameof(this.LocationName), source: this));
            var notifications = new Label { Text = "\U0001F514", VerticalOptions = LayoutOptions.Center };
            // Only the weight of the bell's text changes with IsNotificationAvailable: true makes
            // it bold, and any other value leaves it normal.
            notifications.SetBinding(Label.FontAttributesProperty, new Binding(nameof(this.IsNotificationAvailable), source: this, converter: new NotificationConverter()));
            notifications.GestureRecognizers.Add(CreateTap(nameof(this.OpenNotificationsCommand), this));
            // The tab header's IsComfortMode is false in local mode, which has no notification center;
            // headers that don't bind it keep the bell.
            notifications.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(this.IsComfortMode), source: this));
            // The right-hand button is hidden by default because IsRightHandSideButtonVisible
            // starts as false. Showing it needs both that flag and an image source.
            var rightButton = new Image { HeightRequest = 24, WidthRequest = 24, VerticalOptions = LayoutOptions.Center };
            rightButton.SetBinding(Image.SourceProperty, new Binding(nameof(this.RightHandSideButtonImageSource), source: this));
            rightButton.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(this.IsRightHandSideButtonVisible), source: this));
            rightButton.GestureRecognizers.Add(CreateTap(nameof(this.RightHandSideButtonCommand), this));
            // The order of children fixes the layout left to right: profile, location, right-hand
            // button, then the bell at the end.
            var topRow = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { profile, location, rightButton, notifications } };

            var title = new Label { FontAttributes = FontAttributes.Bold };
            title.SetBinding(Label.TextProperty, new Binding(nameof(this.Title), source: this));

            var search = new SearchBar();
            // TwoWay is set on this binding as well as on SearchTextProperty, so text typed into
            // the bar flows into SearchText and from there out to whatever the page bound.
            search.SetBinding(SearchBar.TextProperty, new Binding(nameof(this.SearchText), BindingMode.TwoWay, source: this));
            search.SetBinding(SearchBar.PlaceholderProperty, new Binding(nameof(this.SearchTextPlaceholder), source: this));
            // Binding the same command to the bar's own SearchCommand makes the keyboard's search
            // key run it as well. That run passes the bar's SearchCommandParameter, which is not
            // bound here, while the TextChanged handler below passes the new text.
            search.SetBinding(SearchBar.SearchCommandProperty, new Binding(nameof(this.SearchCommand), source: this));
            // The search field is shown only on tabs that can search.
            search.IsVisible = false;
            // Visibility is recomputed whenever either input changes, because the bar must show
            // only when both hold. For example, with the default IsSearchbarVisible of true,
            // binding a command shows the bar; setting IsSearchbarVisible to false then hides it
            // while the command stays bound.
            this.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(this.SearchCommand) || e.PropertyName == nameof(this.IsSearchbarVisible))
                {
                    search.IsVisible = this.IsSearchbarVisible && this.SearchCommand != null;
                }
            };
            // Every text change, including clearing the field, offers the new text to
            // SearchCommand, so a page gets search-as-you-type without handling the search key.
            search.TextChanged += (sender, e) =>
            {
                // Comparing with true makes a null command behave like one that cannot execute, so
                // typing with no command bound does nothing.
                if (this.SearchCommand?.CanExecute(e.NewTextValue) == true)
                {
                    this.SearchCommand.Execute(e.NewTextValue);
                }
            };

            // The banner image is fixed at 20 by 20 and sits to the left of the banner text.
            var bannerImage = new Image { HeightRequest = 20, WidthRequest = 20 };
            bannerImage.SetBinding(Image.SourceProperty, new Binding(nameof(this.AccountInformationTabBannerImageSource), source: this));
            var bannerText = new Label();
            bannerText.SetBinding(Label.TextProperty, new Binding(nameof(this.AccountInformationTabBannerText), source: this));
            // The text colour applies only to the label, while the background colour below is set
            // on the whole banner row.
            bannerText.SetBinding(Label.TextColorProperty, new Binding(nameof(this.AccountInformationTextColor), source: this));
            var banner = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { bannerImage, bannerText } };
            banner.SetBinding(VisualElement.BackgroundColorProperty, new Binding(nameof(this.AccountInformationBackgroundColor), source: this));
            // Because the visibility binding is on the banner row, hiding it removes the image,
            // the text and the tap target together.
            banner.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(this.AccountInformationIsTabBannerVisible), source: this));
            banner.GestureRecognizers.Add(CreateTap(nameof(this.AccountInformationTabBannerTappedCommand), this));

            // The vertical order is banner, icon row, title, search field, so the account banner
            // sits above everything else in the header.
            this.Content = new StackLayout { Children = { banner, topRow, title, search } };
        }

        /// <summary>
        /// Each accessor goes through GetValue and SetValue, so setting a value in code, in XAML or
        /// by a binding raises PropertyChanged. The child bindings and the search visibility
        /// handler react to that event.
        /// </summary>
        public string Title
        {
            get => (string)this.GetValue(TitleProperty);
            set => this.SetValue(TitleProperty, value);
        }

        public string LocationName
        {
            get => (string)this.GetValue(LocationNameProperty);
            set => this.SetValue(LocationNameProperty, value);
        }

        public ImageSource ProfileImage
        {
            get => (ImageSource)this.GetValue(ProfileImageProperty);
            set => this.SetValue(ProfileImageProperty, value);
        }

        public ICommand ProfileImageTapCommand
        {
            get => (ICommand)this.GetValue(ProfileImageTapCommandProperty);
            set => this.SetValue(ProfileImageTapCommandProperty, value);
        }

        public bool IsNotificationAvailable
        {
            get => (bool)this.GetValue(IsNotificationAvailableProperty);
            set => this.SetValue(IsNotificationAvailableProperty, value);
        }

        public ICommand OpenNotificationsCommand
        {
            get => (ICommand)this.GetValue(OpenNotificationsCommandProperty);
            set => this.SetValue(OpenNotificationsCommandProperty, value);
        }

        public bool IsComfortMode
        {
            get => (bool)this.GetValue(IsComfortModeProperty);
            set => this.SetValue(IsComfortModeProperty, value);
        }

        public bool IsRightHandSideButtonVisible
        {
            get => (bool)this.GetValue(IsRightHandSideButtonVisibleProperty);
            set => this.SetValue(IsRightHandSideButtonVisibleProperty, value);
        }

        public ICommand RightHandSideButtonCommand
        {
            get => (ICommand)this.GetValue(RightHandSideButtonCommandProperty);
            set => this.SetValue(RightHandSideButtonCommandProperty, value);
        }

        public ImageSource RightHandSideButtonImageSource
        {
            get => (ImageSource)this.GetValue(RightHandSideButtonImageSourceProperty);
            set => this.SetValue(RightHandSideButtonImageSourceProperty, value);
        }

        public bool IsSearchbarVisible
        {
            get => (bool)this.GetValue(IsSearchbarVisibleProperty);
            set => this.SetValue(IsSearchbarVisibleProperty, value);
        }

        public string SearchText
        {
            get => (string)this.GetValue(SearchTextProperty);
            set => this.SetValue(SearchTextProperty, value);
        }

        public string SearchTextPlaceholder
        {
            get => (string)this.GetValue(SearchTextPlaceholderProperty);
            set => this.SetValue(SearchTextPlaceholderProperty, value);
        }

        public ICommand SearchCommand
        {
            get => (ICommand)this.GetValue(SearchCommandProperty);
            set => this.SetValue(SearchCommandProperty, value);
        }

        public Color AccountInformationBackgroundColor
        {
            get => (Color)this.GetValue(AccountInformationBackgroundColorProperty);
            set => this.SetValue(AccountInformationBackgroundColorProperty, value);
        }

        public Color AccountInformationTextColor
        {
            get => (Color)this.GetValue(AccountInformationTextColorProperty);
            set => this.SetValue(AccountInformationTextColorProperty, value);
        }

        public bool AccountInformationIsTabBannerVisible
        {
            get => (bool)this.GetValue(AccountInformationIsTabBannerVisibleProperty);
            set => this.SetValue(AccountInformationIsTabBannerVisibleProperty, value);
        }

        public string AccountInformationTabBannerText
        {
            get => (string)this.GetValue(AccountInformationTabBannerTextProperty);
            set => this.SetValue(AccountInformationTabBannerTextProperty, value);
        }

        public ImageSource AccountInformationTabBannerImageSource
        {
            get => (ImageSource)this.GetValue(AccountInformationTabBannerImageSourceProperty);
            set => this.SetValue(AccountInformationTabBannerImageSourceProperty, value);
        }

        public ICommand AccountInformationTabBannerTappedCommand
        {
            get => (ICommand)this.GetValue(AccountInformationTabBannerTappedCommandProperty);
            set => this.SetValue(AccountInformationTabBannerTappedCommandProperty, value);
        }

        /// <summary>
        /// The recognizer's Command is bound by property name to the source component rather than
        /// assigned, so replacing or late-binding a command on the header updates what a tap runs.
        /// The same helper serves all four tappable parts.
        /// </summary>
        private static TapGestureRecognizer CreateTap(string commandPropertyName, DashboardHeaderComponent source)
        {
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPropertyName, source: source));
            return tap;
        }

        /// <summary>
        /// Shows the bell in bold while notifications are waiting.
        /// </summary>
        private sealed class NotificationConverter : IValueConverter
        {
            /// <summary>
            /// The pattern "value is true" matches only a boxed true. False, null and non-bool
            /// values all give FontAttributes.None.
            /// </summary>
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return value is true ? FontAttributes.Bold : FontAttributes.None;
            }

            /// <summary>
            /// The bell's FontAttributes binding flows only from the component to the label, so no
            /// value is converted back.
            /// </summary>
            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new System.NotSupportedException();
            }
        }
    }
}
