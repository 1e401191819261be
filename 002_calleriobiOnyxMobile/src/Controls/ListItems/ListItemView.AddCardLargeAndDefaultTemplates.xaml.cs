/*
 * Builds list-item views in code for two templates: an add card whose properties are bound by path
 * to item view-model properties, and a label showing a translated read-error title. Each static
 * loader creates a fresh nested loader and returns a new view per call.
 */
using System.Runtime.CompilerServices;
using callerio.biOnyx.Mobile;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.XamlExtensions;
using Prism.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
	public partial class ListItemView : ContentView
	{
		private sealed class TemplateLoaders
		{
			internal sealed class AddCardTemplate
			{
				internal object LoadDataTemplate()
				{
					var card = new AddCardLarge();
					// Paths have no explicit source, so they resolve against whatever
					// BindingContext the card later receives, typically the list item's view
					// model.
					card.SetBinding(AddCardLarge.CommandProperty, nameof(ListItemViewModel.Command));
					card.SetBinding(AddCardLarge.CommandParameterProperty, nameof(ListItemViewModel.CommandParameter));
					card.SetBinding(AddCardLarge.HeaderProperty, nameof(ListItemViewModel.Header));
					card.SetBinding(VisualElement.HeightRequestProperty, nameof(ListItemViewModel.HeightRequest));
					card.SetBinding(View.HorizontalOptionsProperty, nameof(ListItemViewModel.HorizontalOptions));
					card.SetBinding(AddCardLarge.ImageSourceProperty, nameof(ListItemViewModel.ImageSource));
					card.SetBinding(VisualElement.IsVisibleProperty, nameof(ListItemViewModel.IsVisible));
					card.SetBinding(AddCardLarge.SubTextProperty, nameof(ListItemViewModel.SubText));
					card.SetBinding(View.VerticalOptionsProperty, nameof(ListItemViewModel.VerticalOptions));
					card.SetBinding(VisualElement.WidthRequestProperty, nameof(ListItemViewModel.WidthRequest));
					return card;
				}
			}

			internal sealed class DataReadErrorTemplate
			{
				internal object[] parentValues;
				internal ListItemView root;

				internal object LoadDataTemplate()
				{
					var translate = new TranslateExtension();
					translate.Key = "DataReadErrorTitle";
					var label = new Label();
					// The extension is invoked directly without a service provider, so the title
					// is looked up once here and stored as plain text, not a binding.
					label.Text = (string)((IMarkupExtension)translate).ProvideValue(null);
					return label;
				}
			}
		}

		/// <summary>
		/// A new card is built on every call, so no instance is shared between items.
		/// </summary>
		private static object LoadAddCardLargeTemplate() => new TemplateLoaders.AddCardTemplate().LoadDataTemplate();

		private static object LoadDefaultTemplate() => new TemplateLoaders.DataReadErrorTemplate().LoadDataTemplate();
	}
}
