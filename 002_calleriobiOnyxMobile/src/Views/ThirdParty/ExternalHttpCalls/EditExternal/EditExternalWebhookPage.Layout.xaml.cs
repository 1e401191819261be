/*
 * Builds the webhook edit page in code: it registers page-local styles and converters first, then
 * stacks controls bound to the binding context, with the name and location fields read-only.
 * Styles must be added before anything that looks them up by key.
 */
using System.Collections.Generic;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Components;
using callerio.biOnyx.Mobile.Controls.Customs;
using callerio.biOnyx.Mobile.Converters;
using callerio.biOnyx.Mobile.XamlExtensions;
using System.Diagnostics.CodeAnalysis;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF.Material.Forms.UI;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.ExternalHttpCalls.EditExternal
{
    public partial class EditExternalWebhookPage : TitlebarPage
    {
        private CustomMaterialTextField nameTextField;
        private CustomMaterialTextField locationTextField;

        public EditExternalWebhookPage()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Title = Translate("HttpCallTitle");

            Resources.Add("PropertyHeaderSpacing", new Thickness(0, 22, 0, 7));

            var propertyHeaderStyle = new Style(typeof(Label))
            {
                BasedOn = (Style)FindResource("MediumBoldTextStyle")
            };
            propertyHeaderStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = FindResource("PropertyHeaderSpacing") });
            propertyHeaderStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#606060") });
            Resources.Add("PropertyHeaderStyle", propertyHeaderStyle);

            var propertyEntryStyle = new Style(typeof(Entry))
            {
                BasedOn = (Style)FindResource("BaseEntryStyle")
            };
            Resources.Add("PropertyEntryStyle", propertyEntryStyle);

            var propertyMaterialEntryStyle = new Style(typeof(MaterialTextField))
            {
                BasedOn = (Style)FindResource("ValidationMaterialEntryStyle")
            };
            propertyMaterialEntryStyle.Setters.Add(new Setter { Property = MaterialTextField.TextFontSizeProperty, Value = 16d });
            Resources.Add("PropertyMaterialEntryStyle", propertyMaterialEntryStyle);

            var invalidPropertyEntryStyle = new Style(typeof(Entry))
            {
                BasedOn = (Style)FindResource("PropertyEntryStyle")
            };
            invalidPropertyEntryStyle.Setters.Add(new Setter { Property = Entry.PlaceholderColorProperty, Value = FindResource("ErrorColor") });
            Resources.Add("InvalidPropertyEntryStyle", invalidPropertyEntryStyle);

            var horizontalAddCardStyle = new Style(typeof(AddCard));
            horizontalAddCardStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 60d });
            horizontalAddCardStyle.Setters.Add(new Setter { Property = AddCard.AddButtonHeightRequestProperty, Value = 34d });
            horizontalAddCardStyle.Setters.Add(new Setter { Property = AddCard.AddButtonWidthRequestProperty, Value = 34d });
            horizontalAddCardStyle.Setters.Add(new Setter { Property = AddCard.AddButtonImageSizeProperty, Value = 17d });
            Resources.Add("HorizontalAddCardStyle", horizontalAddCardStyle);

            var converters = new ResourceDictionary();
            converters.Add("FunctionWebhookSymbolTypeToImageConverter", new FunctionWebhookSymbolTypeToImageConverter());
            converters.Add("NotEqualConverter", new NotEqualConverter());
            Resources.Add(converters);

            var mainLayout = new StackLayout
            {
                Spacing = 0,
                Style = (Style)FindResource("MainStackLayoutStyle")
            };

            mainLayout.Children.Add(new Label
            {
                Style = (Style)FindResource("PageTitleStyle"),
                Text = Translate("Edit")
            });

            var webhookCardContent = new WebhookCardContent();
            webhookCardContent.SetBinding(WebhookCardContent.FunctionNameProperty, new Binding("FunctionName"));
            webhookCardContent.SetBinding(WebhookCardContent.LocationNameProperty, new Binding("LocationName"));
            webhookCardContent.SetBinding(WebhookCardContent.WebhookCardImageProperty,
                new Binding("Symbol", converter: (IValueConverter)FindResource("FunctionWebhookSymbolTypeToImageConverter")));

            var webhookCard = new WebhookCard
            {
                Margin = new Thickness(0, 50, 0, 20),
                HorizontalOptions = LayoutOptions.Center
            };
            webhookCard.SetValue(WebhookCard.BorderWidthProperty, 3);
            webhookCard.SetValue(WebhookCard.HasTopRightIconProperty, false);
            webhookCard.Content = webhookCardContent;
            mainLayout.Children.Add(webhookCard);

            var testButton = new Button
            {
                Style = (Style)FindResource("SecondaryButtonStyle"),
                Text = Translate("Test")
            };
            testButton.SetBinding(Button.CommandProperty, new Binding("TestCommand"));
            mainLayout.Children.Add(testButton);

            var chooseSymbolCard = new ChooseSymbolCard
            {
                Margin = new Thickness(0, 40, 0, 0)
            };
            chooseSymbolCard.SetBinding(ChooseSymbolCard.SelectedSymbolProperty, new Binding("Symbol", BindingMode.TwoWay));
            mainLayout.Children.Add(chooseSymbolCard);

            mainLayout.Children.Add(new Label
            {
                Opacity = 0.8,
                Style = (Style)FindResource("PropertyHeaderStyle"),
                Text = Translate("Name")
            });

            nameTextField = new CustomMaterialTextField
            {
                StyleId = "nameTextField",
                InputType = MaterialTextFieldInputType.Plain,
                IsEnabled = false,
                Placeholder = Translate("Name"),
                Style = (Style)FindResource("PropertyMaterialEntryStyle")
            };
            nameTextField.SetBinding(MaterialTextField.TextProperty, new Binding("FunctionName"));
            mainLayout.Children.Add(nameTextField);

            mainLayout.Children.Add(new Label
            {
                Opacity = 0.8,
                Style = (Style)FindResource("PropertyHeaderStyle"),
                Text = Translate("Location")
            });

            locationTextField = new CustomMaterialTextField
            {
                StyleId = "locationTextField",
                InputType = MaterialTextFieldInputType.Plain,
                IsEnabled = false,
                Placeholder = Translate("Location"),
                Style = (Style)FindResource("PropertyMaterialEntryStyle")
            };
            locationTextField.SetBinding(MaterialTextField.TextProperty, new Binding("LocationName"));
            mainLayout.Children.Add(locationTextField);

            mainLayout.Children.Add(new Label
            {
                Style = (Style)FindResource("PropertyHeaderStyle"),
                Text = Translate("ExecuteOn")
            });

            var deviceLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            deviceLayout.Children.Add(new Image
            {
                Margin = new Thickness(15),
                Source = (ImageSource)FindResource("XLineController"),
                VerticalOptions = LayoutOptions.Center
            });
            var deviceNameLabel = new Label
            {
                Margin = new Thickness(0, 15, 0, 0),
                Style = (Style)FindResource("MediumTextStyle")
            };
            deviceNameLabel.SetBinding(Label.TextProperty, new Binding("DeviceName"));
            deviceLayout.Children.Add(deviceNameLabel);

            var editCard = new EditCard
            {
                Content = deviceLayout
            };
            editCard.SetBinding(EditCard.CommandProperty, new Binding("EditDeviceCommand"));
            mainLayout.Children.Add(editCard);

            var tokenLayout = new StackLayout
            {
                Margin = new Thickness(0, 15, 0, 0),
                Opacity = 0.8
            };
            tokenLayout.Children.Add(new Label
            {
                Opacity = 0.8,
                Style = (Style)FindResource("PropertyHeaderStyle"),
                Text = Translate("Token")
            });
            tokenLayout.Children.Add(new CustomMaterialTextField
            {
                IsEnabled = false,
                Placeholder = Translate("Token"),
                Style = (Style)FindResource("PropertyMaterialEntryStyle"),
                Text = "***************"
            });
            var expiresAtLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Opacity = 0.8,
                Style = (Style)FindResource("MediumTextStyle")
            };
            expiresAtLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Webhook.ExpiresAt", converter: (IValueConverter)FindResource("NotEqualConverter")) { FallbackValue = false });
            expiresAtLabel.SetBinding(Label.TextProperty, new Binding("ExpiresAtDisplayText"));
            tokenLayout.Children.Add(expiresAtLabel);
            mainLayout.Children.Add(tokenLayout);

            var saveButton = new Button
            {
                Margin = new Thickness(0, 40, 0, 0),
                Style = (Style)FindResource("PrimaryButtonStyle"),
                Text = Translate("Done")
            };
            saveButton.SetBinding(Button.CommandProperty, new Binding("SaveCommand"));
            mainLayout.Children.Add(saveButton);

            Content = mainLayout;
        }

        /// <summary>
        /// Checks the page's resources first, then the application's. A key missing from both
        /// throws KeyNotFoundException rather than returning null.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return (Application.Current.Resources.TryGetValue(key, out var appResource) ? appResource : throw new KeyNotFoundException(key));
        }

        private static string Translate(string key)
        {
            // Runs TranslateExtension outside XAML by calling ProvideValue with no service
            // provider, then casts the result to string.
            return (string)((IMarkupExtension)new TranslateExtension { Key = key }).ProvideValue(null);
        }
    }
}
