/*
 * Builds a data template for a 135 by 135 hint card that stacks an info icon above a translated
 * prompt. Its icon source and label style are looked up by key, first in this layout's own
 * resources and then in the application's.
 */
using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.XamlExtensions;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.Group;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TextAlignment = Xamarin.Forms.TextAlignment;

namespace callerio.biOnyx.Mobile.Controls.Functions
{
    public partial class FunctionConfigurationCollectionComponent : FlexLayout
    {
        private Command _selectEditModeItemCommand;

        private DataTemplate CreateSelectFunctionHintTemplate()
        {
            // The factory runs each time the template creates content, so every card gets its own
            // new views.
            return new DataTemplate(() =>
            {
                var infoIcon = new Image
                {
                    HeightRequest = 26d,
                    WidthRequest = 26d,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Source = (ImageSource)FindStaticResource("InfoYellowIcon")
                };

                var hintLabel = new Label
                {
                    Style = (Style)FindStaticResource("ShadeInfoTextStyle"),
                    Text = ((IMarkupExtension)new TranslateExtension { Key = "SelectFunctionPageText" }).ProvideValue(null) as string
                };

                var stack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center
                };
                // A StackLayout is vertical by default, so adding the icon first puts it above the
                // label.
                stack.Children.Add(infoIcon);
                stack.Children.Add(hintLabel);

                return new ContentView
                {
                    HeightRequest = 135d,
                    WidthRequest = 135d,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = stack
                };
            });
        }

        /// <summary>
        /// Entries in this layout's resources take precedence over application entries with the
        /// same key. When neither has the key, null is returned, and the casts above then yield
        /// null.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }
    }
}
