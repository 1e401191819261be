/*
 * Code-behind for a notification detail form that checks its input fields when they lose focus and
 * when Save or OAuth setup is pressed. The name field is judged by DisplayNameValidator, with the
 * outcome written to the page's view model, while every other field validates itself through the
 * text field's ValidateTextFieldAsync extension.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Common.Validation;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Helper.Extensions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.NotificationApi
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationDetailPage : TitlebarPage
    {
        public NotificationDetailPage()
        {
            // InitializeComponent must run first so the XAML-named fields used by BindFormFields
            // and the handlers exist.
            InitializeComponent();
            BindFormFields();
        }

        private async void MaterialTextField_Unfocused(object sender, FocusEventArgs e)
        {
            // Senders that are not MaterialTextField are ignored.
            if (sender is XF.Material.Forms.UI.MaterialTextField entry)
            {
                if (sender == nameTextField)
                {
                    ValidateNameField(nameTextField.Text);
                }
                else
                {
                    await ValidateTextFieldAsync(entry).ConfigureAwait(true);
                }
            }
        }

        private async Task ValidateTextFieldAsync(XF.Material.Forms.UI.MaterialTextField m)
        {
            // ConfigureAwait(true) resumes on the captured UI context, since the handlers go on to
            // touch controls.
            await m.ValidateTextFieldAsync().ConfigureAwait(true);
        }

        private void ValidateNameField(string name)
        {
            // With any other binding context the name check does nothing.
            if (BindingContext is NotificationDetailBaseViewModel vm)
            {
                if (DisplayNameValidator.IsValid(name))
                {
                    // A valid name only clears the flag; the earlier error text is left in place.
                    vm.IsFunctionNameInvalid = false;
                }
                else
                {
                    vm.IsFunctionNameInvalid = true;
                    vm.FunctionNameValidationErrorText = Translations.NameNotValid;
                }
            }
        }

        // Button Events
        private async void SaveClicked(object sender, EventArgs e)
        {
            // The name check runs first, then each field is awaited one after another in form
            // order.
            ValidateNameField(nameTextField.Text);
            await ValidateTextFieldAsync(urlTextField).ConfigureAwait(true);
            await ValidateTextFieldAsync(accessTokenTextField).ConfigureAwait(true);
            await ValidateTextFieldAsync(refreshTokenTextField).ConfigureAwait(true);
            await ValidateTextFieldAsync(tokenEndpointTextField).ConfigureAwait(true);
            await ValidateTextFieldAsync(scopeTextField).ConfigureAwait(true);
            await ValidateTextFieldAsync(expiresInTextField).ConfigureAwait(true);
        }

        private async void SetupOAuthClicked(object sender, EventArgs e)
        {
            // Only the authorization URL is checked before OAuth setup.
            await ValidateTextFieldAsync(oauthAuthorizationUrlTextField).ConfigureAwait(true);
        }
    }
}
