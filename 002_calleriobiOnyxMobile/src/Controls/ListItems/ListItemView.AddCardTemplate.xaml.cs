/*
 * Builds a data template whose cards bind their size, layout, visibility, corner radius and
 * command by name to ListItemViewModel properties on the card's binding context; the loader
 * instantiates one card from a fresh template.
 */
using System.Runtime.CompilerServices;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Shared.Extensions;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.ListItems
{
	public partial class ListItemView : ContentView
	{
		private static DataTemplate CreateAddCardTemplate()
		{
			// The factory runs on each CreateContent call, so every card gets its own bindings.
			return new DataTemplate(() =>
			{
				var addCard = new AddCard();
				// Paths have no explicit source, so they resolve against whatever binding context
				// the card receives.
				addCard.SetBinding(AddCard.AddButtonHeightRequestProperty, nameof(ListItemViewModel.ButtonHeightRequest));
				addCard.SetBinding(AddCard.AddButtonImageSizeProperty, nameof(ListItemViewModel.ButtonImageSize));
				addCard.SetBinding(AddCard.AddButtonWidthRequestProperty, nameof(ListItemViewModel.ButtonWidthRequest));
				addCard.SetBinding(AddCard.CommandProperty, nameof(ListItemViewModel.Command));
				addCard.SetBinding(AddCard.CommandParameterProperty, nameof(ListItemViewModel.CommandParameter));
				addCard.SetBinding(AddCard.CornerRadiusProperty, nameof(ListItemViewModel.CornerRadius));
				addCard.SetBinding(VisualElement.HeightRequestProperty, nameof(ListItemViewModel.HeightRequest));
				addCard.SetBinding(View.HorizontalOptionsProperty, nameof(ListItemViewModel.HorizontalOptions));
				addCard.SetBinding(VisualElement.IsVisibleProperty, nameof(ListItemViewModel.IsVisible));
				addCard.SetBinding(View.VerticalOptionsProperty, nameof(ListItemViewModel.VerticalOptions));
				addCard.SetBinding(VisualElement.WidthRequestProperty, nameof(ListItemViewModel.WidthRequest));
				return addCard;
			});
		}

		/// <summary>
		/// Returns object because CreateContent does.
		/// </summary>
		private static object LoadAddCardTemplate() => CreateAddCardTemplate().CreateContent();
    }
}
