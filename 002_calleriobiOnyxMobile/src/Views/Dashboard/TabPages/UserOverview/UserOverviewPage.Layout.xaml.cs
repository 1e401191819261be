/*
 * Builds the user list page in code: a bound header, a refreshable filtered user list with an
 * empty-state label, and an add button, inside a busy overlay.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Controls;
using callerio.biOnyx.Mobile.Controls.Components;
using callerio.biOnyx.Mobile.Converters;
using callerio.biOnyx.Mobile.XamlExtensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using ImageButton = callerio.biOnyx.Mobile.Controls.ImageButton;

namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.UserOverview
{
	public partial class UserOverviewPage : BasePage
	{
		/// <summary>
		/// Converters are added before any lookup because FindResource checks page resources first
		/// and only then application resources.
		/// </summary>
		private void InitializeComponent()
		{
			var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
			NameScope.SetNameScope(this, nameScope);
			nameScope.RegisterName("Instance", this);
			if (StyleId == null)
				StyleId = "Instance";
			Instance = this;

			var resources = new ResourceDictionary();
			Resources = resources;
			resources.Add("ListIsNullOrEmptyConverter", new ListIsNullOrEmptyConverter());
			resources.Add("UserRoleToImageConverter", new UserRoleToImageConverter());

			object FindResource(string key) =>
				Resources.TryGetValue(key, out var value) ? value : Application.Current.Resources[key];

			string Translate(string key) =>
				(string)((IMarkupExtension)new TranslateExtension { Key = key }).ProvideValue(null);

			IconImageSource = (ImageSource)FindResource("UserIcon");

			var headerComponent = new DashboardHeaderComponent();
			headerComponent.Title = Translate("User");
			headerComponent.SetBinding(DashboardHeaderComponent.AccountInformationBackgroundColorProperty, "TabHeaderViewModel.AccountInformationBackgroundColor");
			headerComponent.SetBinding(DashboardHeaderComponent.AccountInformationIsTabBannerVisibleProperty, "TabHeaderViewModel.AccountInformationIsTabBannerVisible");
			headerComponent.SetBinding(DashboardHeaderComponent.AccountInformationTabBannerImageSourceProperty, "TabHeaderViewModel.AccountInformationTabBannerImageSource");
			headerComponent.SetBinding(DashboardHeaderComponent.AccountInformationTabBannerTappedCommandProperty, "TabHeaderViewModel.AccountInformationBannerTappedCommand");
			headerComponent.SetBinding(DashboardHeaderComponent.AccountInformationTabBannerTextProperty, "TabHeaderViewModel.AccountInformationTabBannerText");
			headerComponent.SetBinding(DashboardHeaderComponent.AccountInformationTextColorProperty, "TabHeaderViewModel.AccountInformationTextColor");
			headerComponent.SetBinding(DashboardHeaderComponent.IsComfortModeProperty, "TabHeaderViewModel.IsComfortMode");
			headerComponent.SetBinding(DashboardHeaderComponent.IsNotificationAvailableProperty, "TabHeaderViewModel.IsNotificationAvailable");
			headerComponent.SetBinding(DashboardHeaderComponent.IsRightHandSideButtonVisibleProperty, "IsTimeScheduleButtonVisible");
			headerComponent.SetBinding(DashboardHeaderComponent.IsSearchbarVisibleProperty, "TabHeaderViewModel.IsComfortMode");
			headerComponent.SetBinding(DashboardHeaderComponent.LocationNameProperty, "TabHeaderViewModel.Location.Name");
			headerComponent.SetBinding(DashboardHeaderComponent.OpenNotificationsCommandProperty, "TabHeaderViewModel.GoToNotificationCenterPageCommand");
			headerComponent.SetBinding(DashboardHeaderComponent.ProfileImageProperty,
				new Binding("TabHeaderViewModel.CurrentUserRole", converter: (IValueConverter)FindResource("UserRoleToImageConverter")));
			headerComponent.SetBinding(DashboardHeaderComponent.ProfileImageTapCommandProperty, "TabHeaderViewModel.GoToSettingsPageCommand");
			headerComponent.SetBinding(DashboardHeaderComponent.RightHandSideButtonCommandProperty, "GoToTimeScheduleOverviewPageCommand");
			headerComponent.SetBinding(DashboardHeaderComponent.RightHandSideButtonImageSourceProperty, "GoToTimeScheduleButtonImageSource");
			headerComponent.SetBinding(DashboardHeaderComponent.SearchCommandProperty, "FilteredUsersViewModel.FilterCommand");
			headerComponent.SetBinding(DashboardHeaderComponent.SearchTextProperty, "FilteredUsersViewModel.FilterText");
			headerComponent.SearchTextPlaceholder = Translate("UserSearch");
			headerComponent.SetValue(Xamarin.Forms.Layout.PaddingProperty,
				Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? new Thickness(0, -1, 0, 0) : new Thickness(0));
			SetValue(BasePage.HeaderProperty, headerComponent);

			var blockingOverlayContainer = new BusyIndicatorOverlayContainer();
			blockingOverlayContainer.SetBinding(BusyIndicatorOverlayContainer.IsBusyProperty, "IsBusy");

			var grid = new Grid();
			grid.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(12.0, 0.0));
			grid.SetValue(Grid.RowSpacingProperty, 12.0);
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			var refreshView = new RefreshView();
			Grid.SetRow(refreshView, 0);
			Grid.SetRowSpan(refreshView, 2);
			refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");
			refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing", BindingMode.OneWay);
			refreshView.RefreshColor = (Color)FindResource("AccentColor");

			var collectionView = new CollectionView();
			collectionView.SetBinding(ItemsView.ItemsSourceProperty, "FilteredUsersViewModel.FilteredCollection");
			collectionView.Style = (Style)FindResource("SkeletonParentStyle");
			var itemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);
			itemsLayout.SetValue(LinearItemsLayout.ItemSpacingProperty, 12.0);
			collectionView.SetValue(StructuredItemsView.ItemsLayoutProperty, itemsLayout);

			var emptyGrid = new Grid();
			emptyGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("FilteredUsersViewModel.FilteredCollection",
				converter: (IValueConverter)FindResource("ListIsNullOrEmptyConverter"))
			{
				FallbackValue = "false"
			});
			var nothingFoundLabel = new Label();
			nothingFoundLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
			nothingFoundLabel.Text = Translate("UsersNotFound");
			nothingFoundLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
			emptyGrid.Children.Add(nothingFoundLabel);
			collectionView.SetValue(ItemsView.EmptyViewProperty, emptyGrid);

			var itemTemplate = new DataTemplate();
			var itemTemplateLoader = new ait
			{
				parentValues = new object[] { itemTemplate, collectionView, refreshView, grid, blockingOverlayContainer, this },
				root = this
			};
			((IDataTemplate)itemTemplate).LoadTemplate = itemTemplateLoader.LoadDataTemplate;
			collectionView.SetValue(ItemsView.ItemTemplateProperty, itemTemplate);

			refreshView.SetValue(ContentView.ContentProperty, collectionView);
			grid.Children.Add(refreshView);

			var addUserButton = new ImageButton();
			Grid.SetRow(addUserButton, 1);
			addUserButton.SetValue(View.MarginProperty, new Thickness(0, 0, 0, 12));
			addUserButton.BackgroundColor = (Color)FindResource("AccentColor");
			addUserButton.SetBinding(ImageButton.CommandProperty, "AddUserCommand");
			addUserButton.SetValue(Frame.CornerRadiusProperty, 28f);
			addUserButton.SetValue(Frame.HasShadowProperty, true);
			addUserButton.SetValue(VisualElement.HeightRequestProperty, 56.0);
			addUserButton.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
			addUserButton.SetValue(ImageButton.ImageSizeProperty, 28.0);
			addUserButton.SetBinding(VisualElement.IsEnabledProperty, "HasSystemKey");
			addUserButton.SetBinding(VisualElement.IsVisibleProperty, "IsAddButtonVisible");
			addUserButton.SetBinding(VisualElement.OpacityProperty, "OpacityValueForAddUserButton");
			addUserButton.Source = (ImageSource)FindResource("PlusIcon");
			addUserButton.SetValue(View.VerticalOptionsProperty, LayoutOptions.End);
			addUserButton.SetValue(VisualElement.WidthRequestProperty, 56.0);
			grid.Children.Add(addUserButton);

			blockingOverlayContainer.SetValue(ContentView.ContentProperty, grid);
			SetValue(ContentPage.ContentProperty, blockingOverlayContainer);
		}
	}
}
