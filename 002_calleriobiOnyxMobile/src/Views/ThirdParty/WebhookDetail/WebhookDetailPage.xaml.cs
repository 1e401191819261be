/*
 * Validates the inputs of a webhook detail page as the user edits them. When a field loses focus,
 * the name field is checked with DisplayNameValidator and the result is written to the view model,
 * while other material text fields use the ValidateTextFieldAsync extension. The save handler runs
 * the same checks over every field in a fixed order, and the OAuth setup handler checks only the
 * authorization URL field.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Common.Validation;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Helper.Extensions;
using callerio.biOnyx.Mobile.Views.ThirdParty.ThirdPartyBase;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF.Material.Forms.UI;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.WebhookDetail
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebhookDetailPage : TitlebarPage
    {
        private async void MaterialTextField_Unfocused(object sender, FocusEventArgs e)
        {
            if (sender is MaterialTextField materialTextField)
            {
                // The name field is matched by reference and routed to the view-model check
                // instead of the extension.
                if (sender == nameTextField)
                {
                    ValidateNameField(nameTextField.Text);
                }
                else
                {
                    await ValidateTextFieldAsync(materialTextField);
                }
            }
        }

        private async Task ValidateTextFieldAsync(MaterialTextField m)
        {
            await m.ValidateTextFieldAsync();
        }

        private void ValidateNameField(string name)
        {
            // If the binding context is not a WebhookDetailBaseViewModel, no flag or error text is
            // changed.
            if (BindingContext is WebhookDetailBaseViewModel viewModel)
            {
                if (DisplayNameValidator.IsValid(name))
                {
                    // The earlier error text is left in place, so only the flag shows that the
                    // name is valid.
                    viewModel.IsFunctionNameInvalid = false;
                }
                else
                {
                    viewModel.IsFunctionNameInvalid = true;
                    viewModel.FunctionNameValidationErrorText = Translations.NameNotValid;
                }
            }
        }

        private async void SaveClicked(object sender, System.EventArgs e)
        {
            // Each check is awaited before the next starts, and no result is read here.
            ValidateNameField(nameTextField.Text);
            await ValidateTextFieldAsync(locationTextField);
            await ValidateTextFieldAsync(urlTextField);
            await ValidateTextFieldAsync(accessTokenTextField);
            await ValidateTextFieldAsync(refreshTokenTextField);
            await ValidateTextFieldAsync(tokenEndpointTextField);
            await ValidateTextFieldAsync(scopeTextField);
            await ValidateTextFieldAsync(expiresInTextField);
        }

        private async void SetupOAuthClicked(object sender, System.EventArgs e)
        {
            await ValidateTextFieldAsync(oauthAuthorizationUrlTextField);
        }
    }
}
