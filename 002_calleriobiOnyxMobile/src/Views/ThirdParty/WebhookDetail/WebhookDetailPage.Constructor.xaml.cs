/*
 * Connects the webhook detail page's controls to view-model properties by property path. Every
 * binding is created without a source, so each one resolves against the page's BindingContext
 * whenever that is set.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using XF.Material.Forms.UI;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.WebhookDetail
{
    public partial class WebhookDetailPage : TitlebarPage
    {
        public WebhookDetailPage() : base()
        {
            // The named controls are only assigned once the XAML has loaded, so calling SetBinding
            // before this would fail on null fields.
            InitializeComponent();

            DeleteButtonInstance.SetBinding(
                callerio.biOnyx.Mobile.Controls.ImageButton.ClickCommandProperty,
                nameof(WebhookDetailPageViewModel.RemoveWebhookCommand));

            // The title bar's right button visibility follows IsNewWebhook directly, with no
            // converter.
            WebhookDetailPageRoot.SetBinding(
                TitlebarPage.RightButtonIsVisibleProperty,
                nameof(WebhookDetailPageViewModel.IsNewWebhook));

            // The name field takes its text, error message and error flag from three separate
            // properties.
            nameTextField.SetBinding(
                MaterialTextField.TextProperty,
                nameof(WebhookDetailPageViewModel.FunctionName));

            nameTextField.SetBinding(
                MaterialTextField.ErrorTextProperty,
                nameof(WebhookDetailPageViewModel.FunctionNameValidationErrorText));

            nameTextField.SetBinding(
                MaterialTextField.HasErrorProperty,
                nameof(WebhookDetailPageViewModel.IsFunctionNameInvalid));

            locationTextField.SetBinding(
                MaterialTextField.TextProperty,
                nameof(WebhookDetailPageViewModel.LocationName));

            // This nested path is a plain string that the compiler does not check, so renaming a
            // property along it silently breaks the binding.
            urlTextField.SetBinding(
                MaterialTextField.TextProperty,
                "Webhook.Definition.Url");

            accessTokenTextField.SetBinding(MaterialTextField.TextProperty, nameof(WebhookDetailPageViewModel.AccessToken));
            refreshTokenTextField.SetBinding(MaterialTextField.TextProperty, nameof(WebhookDetailPageViewModel.RefreshToken));
            tokenEndpointTextField.SetBinding(MaterialTextField.TextProperty, nameof(WebhookDetailPageViewModel.TokenEndpoint));
            scopeTextField.SetBinding(MaterialTextField.TextProperty, nameof(WebhookDetailPageViewModel.Scope));
            expiresInTextField.SetBinding(MaterialTextField.TextProperty, nameof(WebhookDetailPageViewModel.ExpiresIn));
            oauthAuthorizationUrlTextField.SetBinding(MaterialTextField.TextProperty, nameof(WebhookDetailPageViewModel.AuthorizationEndpoint));
        }
    }
}
