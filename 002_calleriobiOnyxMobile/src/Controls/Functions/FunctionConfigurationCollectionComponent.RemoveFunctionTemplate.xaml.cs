/*
 * Builds the item template for a flexible collection of function configurations, where each item
 * is a fixed-height stack holding two removable cards: one for webhook functions and one for all
 * others. A binding on IsWebhookFunction decides which of the two is visible. Both cards send the
 * item to the component's RemoveFunctionCommand when their icon is tapped. The file also declares
 * the SetStatusIconCommand bindable property.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Components;

namespace callerio.biOnyx.Mobile.Controls.Functions
{
   public partial class FunctionConfigurationCollectionComponent : FlexLayout
   {

      // --------------------------------------------------------------------------
      // Data

      /// <summary>
      /// The set status icon command bindable property.
      /// </summary>
      public static readonly BindableProperty SetStatusIconCommandProperty =
              BindableProperty.Create(nameof(SetStatusIconCommand),
                                      typeof(ICommand),
                                      typeof(FunctionConfigurationCollectionComponent));

      /// <summary>
      /// Gets or sets the set status icon command.
      /// </summary>
      public ICommand SetStatusIconCommand
      {
         // Going through GetValue and SetValue lets bindings and styles that target
         // SetStatusIconCommandProperty reach this value.
         get => (ICommand)this.GetValue(SetStatusIconCommandProperty);
         set => this.SetValue(SetStatusIconCommandProperty, value);
      }

      // --------------------------------------------------------------------------
      // Layout

      /// <summary>
      /// Creates the template that shows one function as a removable card.
      /// </summary>
      private DataTemplate CreateFunctionTemplate()
      {
         // The factory runs for each item the template creates, so every item gets its own fresh
         // stack and cards.
         return new DataTemplate(() =>
         {
            // Both cards are always added, but only one is ever visible, so the cell height holds
            // a single card.
            var layout = new StackLayout { HeightRequest = UIConstants.FunctionCardCellHeight };
            layout.Children.Add(this.CreateFunctionCard(false));
            layout.Children.Add(this.CreateFunctionCard(true));
            return layout;
         });
      }

      /// <summary>
      /// Creates the card for ordinary functions or for webhook functions.
      /// </summary>
      private RemoveCard CreateFunctionCard(bool isWebhookFunction)
      {
         var card = new RemoveCard
         {
            Margin = new Thickness(12d, 8d),
            CardColor = (Color)this.FindResource("AccentLightColor"),
            HeightRequest = UIConstants.FunctionCardHeight
         };

         // The source is this component rather than the item's binding context, so every card
         // shares one command.
         card.SetBinding(RemoveCard.ImageCommandProperty, new Binding(nameof(RemoveFunctionCommand), source: this));
         // The "." path passes the whole item as the command parameter, so the command knows which
         // function was tapped.
         card.SetBinding(RemoveCard.ImageCommandParameterProperty, new Binding("."));
         // For an item with IsWebhookFunction true, the webhook card binds true and shows. The
         // other card's inverted binding yields false, so it hides.
         card.SetBinding(VisualElement.IsVisibleProperty,
                         isWebhookFunction
                            ? new Binding("IsWebhookFunction")
                            : new Binding("IsWebhookFunction", converter: (IValueConverter)this.FindResource("BooleanInverterConverter")));
         card.Style = (Style)this.FindResource("RemoveCardTopIconStyle");
         card.WidthRequest = 135d;

         var content = new FunctionCardContent();
         content.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(12d, 8d, 0d, 28d));
         // Busy text is switched off for every card built here.
         content.SetValue(FunctionCardContent.BusyTextVisibleProperty, false);
         // Webhook cards take their image from FunctionWebhook.Symbol, and the other cards take it
         // from Function.Type, each through its own converter.
         content.SetBinding(FunctionCardContent.FunctionImageProperty,
                            isWebhookFunction
                               ? new Binding("FunctionWebhook.Symbol", converter: (IValueConverter)this.FindResource("FunctionWebhookSymbolTypeToImageConverter"))
                               : new Binding("Function.Type", converter: (IValueConverter)this.FindResource("FunctionTypeToImageConverter")));
         // The remaining bindings are the same for both card kinds and resolve against the item.
         content.SetBinding(FunctionCardContent.FunctionNameProperty, new Binding("FunctionName"));
         content.SetBinding(FunctionCardContent.FunctionOperationNameProperty, new Binding("OperationName"));
         content.SetBinding(FunctionCardContent.IntegrationImageProperty, new Binding("IntegrationImage"));
         content.SetBinding(FunctionCardContent.IsSchuecoProperty, new Binding("IsSchueco"));

         card.Content = content;
         return card;
      }

      // --------------------------------------------------------------------------
   }

   // ------------------------------------------------------------------------------
}
