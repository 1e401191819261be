using System;
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Controls.Customs;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.ThirdParty;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.ThirdParty.ThirdPartyBase;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF.Material.Forms.UI;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.ExternalHttpCalls.EditExternal
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditExternalWebhookPage : TitlebarPage<EditExternalWebhookPageViewModel>
    {
        /// <summary>
        /// Kept as fields rather than locals so they can be reached after construction.
        /// </summary>
        private CustomMaterialTextField nameTextField;
        private CustomMaterialTextField locationTextField;

        public override string Title => this.UseTranslation(TranslationKeys.ExternalHttpCalls);

        public override MaterialFloatingActionButton FloatingActionButton => actionButton;

        /// <summary>
        /// Reminder shown when the function name is longer than the frontend allows.
        /// </summary>
        public override string CustomReminderTextKey => TranslationKeys.ExternalHttpCallsHintFunctionNameTooLongFrontend;

        /// <summary>
        /// Defined in this class, so the page takes no layout from a XAML file.
        /// </summary>
        public EditExternalWebhookPage() => InitializeComponent(); 

        /// <summary>
        /// Builds the page in code under the name the XAML generator would use. The preview labels
        /// bind to the same properties as the editors, so they follow every edit as it is typed.
        /// </summary>
        private void InitializeComponent()
        {
            var previewFunctionNameLabel = new Label();
            previewFunctionNameLabel.SetBinding(Label.TextProperty, nameof(EditExternalWebhookPageViewModel.FunctionName));

            var previewLocationNameLabel = new Label();
            previewLocationNameLabel.SetBinding(Label.TextProperty, nameof(EditExternalWebhookPageViewModel.LocationName));

            var previewSymbolLabel = new Label();
            previewSymbolLabel.SetBinding(Label.TextProperty, nameof(EditExternalWebhookPageViewModel.Symbol));

            var testButton = new Button();
            testButton.SetBinding(Button.CommandProperty, nameof(EditExternalWebhookPageViewModel.TestCommand));

            var symbolPicker = new Picker
            {
                ItemsSource = Enum.GetValues(typeof(FunctionWebhookSymbol))
            };
            symbolPicker.SetBinding(Picker.SelectedItemProperty, nameof(EditExternalWebhookPageViewModel.Symbol), BindingMode.TwoWay);

            nameTextField = new CustomMaterialTextField();
            nameTextField.SetBinding(MaterialTextField.TextProperty, nameof(EditExternalWebhookPageViewModel.FunctionName), BindingMode.TwoWay);

            locationTextField = new CustomMaterialTextField();
            locationTextField.SetBinding(MaterialTextField.TextProperty, nameof(EditExternalWebhookPageViewModel.LocationName), BindingMode.TwoWay);

            var editDeviceGesture = new TapGestureRecognizer();
            editDeviceGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(EditExternalWebhookPageViewModel.EditDeviceCommand));

            var deviceNameLabel = new Label();
            deviceNameLabel.SetBinding(Label.TextProperty, nameof(EditExternalWebhookPageViewModel.DeviceName));
            deviceNameLabel.GestureRecognizers.Add(editDeviceGesture);

            var expiresAtLabel = new Label();
            expiresAtLabel.SetBinding(Label.TextProperty, "Webhook.ExpiresAt", stringFormat: "{0:d}");

            var expiresAtDisplayTextLabel = new Label();
            expiresAtDisplayTextLabel.SetBinding(Label.TextProperty, nameof(EditExternalWebhookPageViewModel.ExpiresAtDisplayText));

            var saveButton = new Button();
            saveButton.SetBinding(Button.CommandProperty, nameof(EditExternalWebhookPageViewModel.SaveCommand));

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        new StackLayout
                        {
                            Children =
                            {
                                previewSymbolLabel,
                                previewFunctionNameLabel,
                                previewLocationNameLabel,
                                testButton
                            }
                        },
                        symbolPicker,
                        nameTextField,
                        locationTextField,
                        deviceNameLabel,
                        expiresAtLabel,
                        expiresAtDisplayTextLabel,
                        saveButton
                    }
                }
            };
        }
    }

    /// <summary>
    /// Adds no members: all state and commands come from WebhookDetailBaseViewModel, and the
    /// constructor only forwards its services there.
    /// </summary>
    public class EditExternalWebhookPageViewModel : WebhookDetailBaseViewModel
    {
        public EditExternalWebhookPageViewModel(IBaseServices baseServices, 
                                             IFunctionWebhookServiceClient functionWebhookServiceClient, 
                                             IFunctionServiceClient functionServiceClient, 
                                             ISystemServiceClient systemServiceClient,
                                             IAppStateService appStateService,
                                             IUserInteractionService userInteractionService,
                                             IDeviceServiceClient deviceServiceClient,
                                             IDeviceRulesServiceClient deviceRulesServiceClient,
                                             IStatusCodeAlertService statusCodeAlertService) 
            : base(baseServices, functionWebhookServiceClient, functionServiceClient, systemServiceClient, appStateService, userInteractionService, deviceServiceClient, deviceRulesServiceClient, statusCodeAlertService)
        { }
    }
}
