using System.Collections.Generic;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.Components;
using callerio.biOnyx.Mobile.XamlExtensions;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Logs {

    public partial class LogDetailsPage : TitlebarPage {

        private void InitializeComponent() {
            var resources = new ResourceDictionary();
            Resources = resources;

            var labelValueStyle = new Style(typeof(Label)) {
                BasedOn = (Style)GetStaticResource("MediumTextStyle")
            };
            labelValueStyle.Setters.Add(new Setter {
                Property = TouchEffect.LongPressCommandProperty,
                Value = new Binding("LongTapCommand")
            });
            labelValueStyle.Setters.Add(new Setter {
                Property = TouchEffect.LongPressCommandParameterProperty,
                Value = new Binding("Text", source: RelativeBindingSource.Self)
            });
            resources.Add("LabelValueStyle", labelValueStyle);

            var separatorBoxViewStyle = new Style(typeof(BoxView));
            separatorBoxViewStyle.Setters.Add(new Setter {
                Property = BoxView.ColorProperty,
                Value = GetStaticResource("SeparatorColor")
            });
            separatorBoxViewStyle.Setters.Add(new Setter {
                Property = View.MarginProperty,
                Value = new Thickness(0, 0, 0, 0)
            });
            separatorBoxViewStyle.Setters.Add(new Setter {
                Property = VisualElement.HeightRequestProperty,
                Value = 1d
            });
            resources.Add("SeparatorBoxViewStyle", separatorBoxViewStyle);

            Title = Translate("Details");
            SetBinding(BaseEnhancedPage.BackCommandProperty, new Binding("GoBackCommand"));
            CompressedLayout.SetIsHeadless(this, false);

            var mainLayout = new StackLayout {
                Style = (Style)GetStaticResource("MainStackLayoutStyle")
            };

            var pageTitleLabel = new Label {
                Style = (Style)GetStaticResource("PageTitleStyle"),
                Text = Translate("Details")
            };
            mainLayout.Children.Add(pageTitleLabel);

            var clickCard = new ClickCard();
            clickCard.SetValue(ClickCard.CardColorProperty, Color.Transparent);
            clickCard.SetValue(ClickCard.CornerRadiusProperty, 0f);

            var logsCardContent = new LogsCardContent();
            logsCardContent.SetBinding(LogsCardContent.EventTextProperty, new Binding("LogOverview.EventText"));
            logsCardContent.SetBinding(LogsCardContent.HeaderProperty, new Binding("UserDetails.User.DisplayName"));
            logsCardContent.HeaderLabelStyle = (Style)GetStaticResource("LargeTextStyle");
            logsCardContent.SetValue(LogsCardContent.IdentityDeviceImageSizeProperty, 30d);
            logsCardContent.SetBinding(LogsCardContent.IdentityDeviceImageSourceProperty, new Binding("LogOverview.AccessTypeImage"));
            logsCardContent.SetBinding(LogsCardContent.IsBusyProperty, new Binding("IsBusy",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(LogsPageViewModel))));
            logsCardContent.SetValue(LogsCardContent.ImageSizeProperty, (double)new OnIdiom<double> { Default = 30d, Phone = 0d });

            var eventTimeLabel = new Label();
            eventTimeLabel.SetValue(global::Xamarin.Forms.Skeleton.Skeleton.HideProperty, true);
            eventTimeLabel.SetBinding(global::Xamarin.Forms.Skeleton.Skeleton.IsBusyProperty, new Binding("IsBusy",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(LogDetailsPageViewModel))));
            eventTimeLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            eventTimeLabel.Style = (Style)GetStaticResource("MediumTextStyle");
            eventTimeLabel.SetBinding(Label.TextProperty, new Binding("LogOverview.LogEntry.EventTime", stringFormat: "{0:HH\\:mm}"));
            eventTimeLabel.VerticalOptions = LayoutOptions.Center;

            logsCardContent.SetValue(ContentView.ContentProperty, eventTimeLabel);
            clickCard.SetValue(ContentView.ContentProperty, logsCardContent);
            mainLayout.Children.Add(clickCard);

            var separator = new BoxView {
                Style = (Style)GetStaticResource("SeparatorBoxViewStyle")
            };
            mainLayout.Children.Add(separator);

            mainLayout.Children.Add(CreateHeaderLabel("Function"));
            mainLayout.Children.Add(CreateValueLabel("LogOverview.LogEntry.FunctionName"));

            mainLayout.Children.Add(CreateHeaderLabel("AccessPoint"));
            mainLayout.Children.Add(CreateValueLabel("LogOverview.LogEntry.AccessPointName"));

            mainLayout.Children.Add(CreateHeaderLabel("Identifier"));
            mainLayout.Children.Add(CreateValueLabel("LogOverview.IdentifierText"));

            mainLayout.Children.Add(CreateHeaderLabel("DateTime"));
            mainLayout.Children.Add(CreateValueLabel("LogOverview.LogEntry.EventTime"));

            mainLayout.Children.Add(CreateHeaderLabel("UserId"));
            mainLayout.Children.Add(CreateValueLabel("UserId"));

            mainLayout.Children.Add(CreateHeaderLabel("UsernameAtAction"));
            mainLayout.Children.Add(CreateValueLabel("LogOverview.LogEntry.UserInfo.Name"));

            var responseStatusHeaderLabel = CreateHeaderLabel("HttpResponseStatusCodeTitle");
            responseStatusHeaderLabel.SetBinding(VisualElement.IsVisibleProperty, CreateSmartHomeOrAlexaBinding());
            mainLayout.Children.Add(responseStatusHeaderLabel);

            var responseStatusLabel = new Label {
                Opacity = 0.5,
                Style = (Style)GetStaticResource("MediumTextStyle")
            };
            responseStatusLabel.SetBinding(Label.TextProperty, new Binding("LogOverview.LogEntry.ResponseStatus"));
            responseStatusLabel.SetBinding(VisualElement.IsVisibleProperty, CreateSmartHomeOrAlexaBinding());
            mainLayout.Children.Add(responseStatusLabel);

            var hostNameHeaderLabel = CreateHeaderLabel("Hostname");
            hostNameHeaderLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("LogOverview.LogEntry.IsSmartHomeConnectionCall"));
            mainLayout.Children.Add(hostNameHeaderLabel);

            var hostNameLabel = new Label {
                Opacity = 0.5,
                Style = (Style)GetStaticResource("MediumTextStyle")
            };
            hostNameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("LogOverview.LogEntry.IsSmartHomeConnectionCall"));
            hostNameLabel.SetBinding(Label.TextProperty, new Binding("LogOverview.LogEntry.HostName"));
            mainLayout.Children.Add(hostNameLabel);

            Content = mainLayout;
        }

        private Label CreateHeaderLabel(string translationKey) {
            return new Label {
                Style = (Style)GetStaticResource("MediumBoldTextStyle"),
                Text = Translate(translationKey)
            };
        }

        private Label CreateValueLabel(string path) {
            var label = new Label {
                Opacity = 0.5,
                Style = (Style)GetStaticResource("LabelValueStyle")
            };
            label.SetBinding(Label.TextProperty, new Binding(path));
            return label;
        }

        private static MultiBinding CreateSmartHomeOrAlexaBinding() {
            return new MultiBinding {
                Converter = new VariableMultiValueConverter { ConditionType = MultiBindingCondition.Any },
                Bindings = {
                    new Binding("LogOverview.LogEntry.IsSmartHomeConnectionCall"),
                    new Binding("LogOverview.LogEntry.IsAlexaRoutineNotification")
                }
            };
        }

        private static string Translate(string key) {
            var extension = new TranslateExtension { Key = key };
            return (string)((IMarkupExtension)extension).ProvideValue(null);
        }

        private object GetStaticResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value)) {
                return value;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value)) {
                return value;
            }
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
