/*
 * Builds the item template for the function collection: each item becomes a fixed-height stack
 * holding an edit card, and the card's content shows the item's image, names and flags through
 * bindings. The card command binds to EditFunctionCommand on Instance. Colours, styles and the
 * converter are found by key, first up the parent chain, then in application resources.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Functions
{
    public partial class FunctionConfigurationCollectionComponent : FlexLayout
    {
        private DataTemplate CreateFunctionCardTemplate()
        {
            // The factory delegate runs each time the template is inflated, so every item gets its
            // own card tree.
            return new DataTemplate(CreateFunctionCard);
        }

        private object CreateFunctionCard()
        {
            var layout = new StackLayout
            {
                HeightRequest = UIConstants.FunctionCardCellHeight
            };

            var card = new EditCard
            {
                Margin = new Thickness(12, 8)
            };
            // The key must resolve to a Color, because a null lookup result cannot be unboxed.
            card.CardColor = (Color)FindResource("AccentLightColor");
            card.SetBinding(EditCard.CommandProperty, new Binding("EditFunctionCommand", source: Instance));
            // "." binds to the item's binding context, so the command receives the item itself.
            card.SetBinding(EditCard.CommandParameterProperty, new Binding("."));
            card.HeightRequest = UIConstants.FunctionCardHeight;
            card.Style = (Style)FindResource("EditCardTopIconStyle");
            card.WidthRequest = 135;

            var content = new FunctionCardContent();
            content.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(12, 8, 0, 28));
            content.SetValue(FunctionCardContent.BusyTextVisibleProperty, false);
            content.SetBinding(FunctionCardContent.FunctionImageProperty,
                new Binding("Function.Type", converter: (IValueConverter)FindResource("FunctionTypeToImageConverter")));
            content.SetBinding(FunctionCardContent.FunctionNameProperty, new Binding("FunctionName"));
            content.SetBinding(FunctionCardContent.FunctionOperationNameProperty, new Binding("OperationName"));
            content.SetBinding(FunctionCardContent.IntegrationImageProperty, new Binding("IntegrationImage"));
            content.SetBinding(FunctionCardContent.IsTorredexProperty, new Binding("IsTorredex"));

            card.SetValue(ContentView.ContentProperty, content);
            layout.Children.Add(card);
            return layout;
        }

        private object FindResource(string key)
        {
            // Walking upward from this control means the nearest ancestor's dictionary wins over
            // outer ones and over the application's.
            for (Element element = this; element != null; element = element.Parent)
            {
                if (element is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue(key, out var value))
                {
                    return value;
                }
            }

            var application = Application.Current;
            if (application?.Resources != null && application.Resources.TryGetValue(key, out var applicationValue))
            {
                return applicationValue;
            }

            // A null result makes the casts in CreateFunctionCard fail for value types, and it
            // leaves reference-typed settings such as the style unset.
            return null;
        }
    }
}
