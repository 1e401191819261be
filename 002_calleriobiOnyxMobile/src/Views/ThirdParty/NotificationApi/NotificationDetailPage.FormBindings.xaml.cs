/*
 * Connects the notification form's text fields to properties of the page's binding context with
 * two-way bindings, so stored values appear in the fields and edits are written back to the same
 * properties.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Controls.Customs;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.NotificationApi
{
    public partial class NotificationDetailPage : TitlebarPage
    {
        /// <summary>
        /// The bindings use property paths rather than a fixed object, so they resolve against
        /// whatever BindingContext the page has now or is given later.
        /// </summary>
        private void BindFormFields()
        {
            nameTextField.SetBinding(CustomMaterialTextField.TextProperty, "FunctionName", BindingMode.TwoWay);
            // Dotted paths walk nested objects; if Webhook or Definition is null, the field shows
            // nothing and typed text is not stored.
            urlTextField.SetBinding(CustomMaterialTextField.TextProperty, "Webhook.Definition.Url", BindingMode.TwoWay);
            accessTokenTextField.SetBinding(CustomMaterialTextField.TextProperty, "AccessTokenAuthentication.AccessToken", BindingMode.TwoWay);
            // The last three fields all read from RefreshTokenAuthentication and share its
            // null-path behaviour.
            refreshTokenTextField.SetBinding(CustomMaterialTextField.TextProperty, "RefreshTokenAuthentication.RefreshToken", BindingMode.TwoWay);
            tokenEndpointTextField.SetBinding(CustomMaterialTextField.TextProperty, "RefreshTokenAuthentication.TokenEndpoint", BindingMode.TwoWay);
            scopeTextField.SetBinding(CustomMaterialTextField.TextProperty, "RefreshTokenAuthentication.Scope", BindingMode.TwoWay);
            oauthAuthorizationUrlTextField.SetBinding(CustomMaterialTextField.TextProperty, "ThirdPartyAuthenticationConfig.AuthorizationUrl", BindingMode.TwoWay);
        }
    }
}
