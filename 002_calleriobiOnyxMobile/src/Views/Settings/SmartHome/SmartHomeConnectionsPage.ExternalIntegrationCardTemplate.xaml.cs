/*
 * Builds one external integration entry as a clickable card that shows the client name and logo.
 * The card's command comes from the enclosing page's binding context, and its parameter is the
 * entry itself. Resources are looked up in the parentValues elements first, then in the
 * application resources.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Components;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Settings.SmartHome {
	[XamlFilePath("Views\\Settings\\SmartHome\\SmartHomeConnectionsPage.xaml")]
	public partial class SmartHomeConnectionsPage : TitlebarPage {
		private sealed partial class np {
			/// <summary>
			/// Must be set before LoadDataTemplate runs. If no SmartHomeConnectionsPage is among
			/// these values, FirstOrDefault yields null for pageRoot.
			/// </summary>
			internal object[] parentValues;

			internal object LoadDataTemplate() {
				var clickCard = new ClickCard();
				var pageRoot = parentValues.OfType<SmartHomeConnectionsPage>().FirstOrDefault();
				clickCard.SetBinding(ClickCard.CommandProperty, new Binding("BindingContext.SelectExternalIntegrationCommand", source: pageRoot));
				clickCard.SetBinding(ClickCard.CommandParameterProperty, new Binding("."));

				var listCardContent = new ListCardContent();
				listCardContent.SetBinding(ListCardContent.HeaderProperty, new Binding("ClientName"));
				var connectIcon = FindResource("SmartHomeConnectIcon");
				// The connect icon replaces a null or unresolvable LogoUri. If that resource is
				// not found, both replacements are null.
				listCardContent.SetBinding(ListCardContent.ImageSourceProperty, new Binding("LogoUri") {
					TargetNullValue = connectIcon,
					FallbackValue = connectIcon
				});

				clickCard.SetValue(ContentView.ContentProperty, listCardContent);
				return clickCard;
			}

			private object FindResource(string key) {
				// Elements are checked in array order, so the first element defining the key wins.
				foreach (var element in parentValues.OfType<VisualElement>()) {
					if (element.Resources != null && element.Resources.TryGetValue(key, out var value)) {
						return value;
					}
				}
				var appResources = Application.Current?.Resources;
				if (appResources != null && appResources.TryGetValue(key, out var appValue)) {
					return appValue;
				}
				return null;
			}
		}
	}
}
