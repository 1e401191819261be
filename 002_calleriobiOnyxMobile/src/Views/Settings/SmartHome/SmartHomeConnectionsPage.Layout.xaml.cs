/*
 * Builds the smart home connections settings page in code as one vertical stack: headings, switch
 * cards, click cards, a list of external integrations and a system id footer. Every dynamic value
 * is bound by property name to the page's binding context. Helper methods build the repeated
 * cards. Text comes from a translation markup extension, and styles and icons come from
 * application resources, so those keys must exist before the page is built.
 */
using System.Collections.Generic;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Components;
using callerio.biOnyx.Mobile.XamlExtensions;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using Prism.Navigation.Xaml;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Settings.SmartHome
{
	public partial class SmartHomeConnectionsPage : TitlebarPage
	{
		/// <summary>
		/// The HTTP card and the integrations list show only while IsSmartHomeConnectionActivated
		/// is true. The notification block needs IsNotificationApiAllowed, and its two click cards
		/// also need IsNotificationApiActivated.
		/// </summary>
		private void InitializeComponent()
		{
			SmartHomeConnectionsPageRoot = this;
			StyleId = "SmartHomeConnectionsPageRoot";
			Title = Translate("SmartHomeConnections");
			this.SetBinding(BaseEnhancedPage.BackCommandProperty, "BackCommand");

			var mainLayout = new StackLayout
			{
				Style = GetResource<Style>("MainStackLayoutStyle")
			};

			mainLayout.Children.Add(new Label
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Style = GetResource<Style>("PageTitleStyle"),
				Text = Translate("SmartHomeConnections")
			});

			mainLayout.Children.Add(new Label
			{
				Style = GetResource<Style>("ShadeInfoTextStyle"),
				Text = Translate("ThirdPartyAPILabel")
			});

			mainLayout.Children.Add(CreateSwitchCard("ActivateCallerioBionyxApi", "IsSmartHomeConnectionActivated", "ToggleSmartHomeConnectionsCommand"));

			var httpCallsCard = new ClickCard
			{
				Content = CreateListCardContent("HttpCallsTitle", "SmartHomeConnectHttpIcon")
			};
			httpCallsCard.SetValue(ClickCard.CommandProperty, new NavigateToExtension { Name = "OwnHttpCallsPage", SourcePage = this });
			httpCallsCard.SetBinding(VisualElement.IsVisibleProperty, "IsSmartHomeConnectionActivated");
			mainLayout.Children.Add(httpCallsCard);

			var notificationLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Start
			};
			notificationLayout.SetBinding(VisualElement.IsVisibleProperty, "IsNotificationApiAllowed");

			notificationLayout.Children.Add(new Label
			{
				Style = GetResource<Style>("ShadeInfoTextStyle"),
				Text = Translate("NotificationApiLabel")
			});

			notificationLayout.Children.Add(CreateSwitchCard("NotificationApiSwitch", "IsNotificationApiActivated", "ToggleNotificationApiCommand"));

			notificationLayout.Children.Add(CreateNotificationClickCard("EditNotificationHookCommand", "NotificationConfigurationButton", "NotificationApiIcon"));
			notificationLayout.Children.Add(CreateNotificationClickCard("ExportSystemMappingCommand", "SystemMappingExportButton", "SendEmailIcon"));

			mainLayout.Children.Add(notificationLayout);

			var otherConnectionsLabel = new Label
			{
				Style = GetResource<Style>("ShadeInfoTextStyle"),
				Text = Translate("OtherConnections")
			};
			otherConnectionsLabel.SetBinding(VisualElement.IsVisibleProperty, "ShouldShowLabel");
			mainLayout.Children.Add(otherConnectionsLabel);

			var integrationsLayout = new StackLayout();
			integrationsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "ExternalIntegrations");
			integrationsLayout.SetBinding(VisualElement.IsVisibleProperty, "IsSmartHomeConnectionActivated");
			BindableLayout.SetItemTemplate(integrationsLayout, new DataTemplate(new np { parentValues = new object[] { integrationsLayout, mainLayout, this } }.LoadDataTemplate));
			mainLayout.Children.Add(integrationsLayout);

			var systemIdLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.EndAndExpand
			};

			systemIdLayout.Children.Add(new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				Opacity = 0.5,
				Style = GetResource<Style>("MediumBoldTextStyle"),
				Text = Translate("SystemId")
			});

			var systemIdValueLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				Opacity = 0.5,
				Style = GetResource<Style>("MediumBoldTextStyle")
			};
			systemIdValueLabel.SetBinding(Label.TextProperty, "SystemId");
			systemIdLayout.Children.Add(systemIdValueLabel);

			mainLayout.Children.Add(systemIdLayout);

			SetValue(ContentPage.ContentProperty, mainLayout);
		}

		private static ContentCard CreateSwitchCard(string labelKey, string isToggledPath, string commandPath)
		{
			var cardLayout = new StackLayout
			{
				Padding = new Thickness(12),
				Orientation = StackOrientation.Horizontal
			};

			cardLayout.Children.Add(new Label
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Style = GetResource<Style>("MediumTextStyle"),
				Text = Translate(labelKey),
				VerticalOptions = LayoutOptions.Center
			});

			var toggle = new Switch
			{
				Style = GetResource<Style>("CallerioSwitch"),
				VerticalOptions = LayoutOptions.Center
			};
			// The switch is only enabled while IsSystemAdmin is true, so other users see its state
			// but cannot change it.
			toggle.SetBinding(VisualElement.IsEnabledProperty, "IsSystemAdmin");
			toggle.SetBinding(Switch.IsToggledProperty, isToggledPath);

			var toggleBehavior = new EventToCommandBehavior
			{
				EventName = "Toggled"
			};
			// The Toggled event runs the command found at commandPath on the binding context.
			toggleBehavior.SetBinding(EventToCommandBehavior.CommandProperty, commandPath);
			toggle.Behaviors.Add(toggleBehavior);

			cardLayout.Children.Add(toggle);

			return new ContentCard
			{
				Content = cardLayout
			};
		}

		private static ClickCard CreateNotificationClickCard(string commandPath, string headerKey, string imageKey)
		{
			var card = new ClickCard
			{
				Padding = new Thickness(0, 6, 0, 0),
				Content = CreateListCardContent(headerKey, imageKey)
			};
			card.SetBinding(ClickCard.CommandProperty, commandPath);
			card.SetBinding(VisualElement.IsVisibleProperty, "IsNotificationApiActivated");
			return card;
		}

		private static ListCardContent CreateListCardContent(string headerKey, string imageKey)
		{
			return new ListCardContent
			{
				Header = Translate(headerKey),
				ImageSource = GetResource<ImageSource>(imageKey)
			};
		}

		private static string Translate(string key)
		{
			// Runs the markup extension outside XAML with no service provider and casts the result
			// to string.
			return (string)((IMarkupExtension)new TranslateExtension { Key = key }).ProvideValue(null);
		}

		private static T GetResource<T>(string key)
		{
			// Throws KeyNotFoundException if the key is absent from application resources (their
			// merged dictionaries included), and InvalidCastException if the entry is not of type T.
			return Application.Current.Resources.TryGetValue(key, out var value) ? (T)value : throw new KeyNotFoundException(key);
		}
	}
}
