/*
 * Backs a page that creates or edits one additional HTTP header for a webhook. Initialize must run
 * first: it fills the name and value fields from an optional existing pair and reads the webhook's
 * current headers. The add command then validates the entered pair and navigates back. It passes
 * the new pair, plus the original pair when editing, so the caller can tell a replacement from a
 * new entry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.Errors;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Shared.Extensions;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using Prism.Navigation;
using Shiny;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.WebhookDetail.RequestHeader
{
    public class RequestHeaderPageViewModel : PageViewModel, IInitialize
    {
        private string contentEncoding, contentValue, submitText;
        public string ContentEncoding { get => contentEncoding;  set => SetProperty(ref contentEncoding, value); }
        public string ContentValue { get => contentValue; set => SetProperty(ref contentValue, value); }
        public string SubmitText { get => submitText; set => SetProperty(ref submitText, value); }

        /// <summary>
        /// A default pair, with a null key and value, means the page is adding. A pair with both
        /// parts non-empty means it is editing.
        /// </summary>
        public KeyValuePair<string, string> UneditedPair { get; set; }
        public Dictionary<string, string> AdditionalHeadersBefore { get; set; }
        public RequestHeaderPageViewModel(IBaseServices baseServices) : base(baseServices) { }

        public void Initialize(INavigationParameters parameters)
        {
            SubmitText = Translations.Add;

            var pair = new KeyValuePair<string, string>();
            // A passed pair is used only when both its key and value are non-empty. Otherwise the
            // page stays in add mode with the Add label.
            if (parameters.TryGetValue("InternalFunctionWebhookDTOChangeObject", out pair)
                && string.IsNullOrEmpty(pair.Key) is false
                && string.IsNullOrEmpty(pair.Value) is false)
            {
                UneditedPair = pair;
                ContentEncoding = pair.Key;
                ContentValue = pair.Value;
                SubmitText = Translations.Edit;
            }

            if (parameters.TryGetValue("InternalFunctionWebhookDTOObject", out InternalFunctionWebhookDTO result))
            {
                // With no definition or no existing headers, the method returns early and
                // AdditionalHeadersBefore stays null.
                if (result.Definition is null || result.Definition.AdditionalHttpHeaders.NullOrEmpty())
                {
                    return;
                }

                AdditionalHeadersBefore = result.Definition.AdditionalHttpHeaders;
            }
            else
            {
                // The webhook object is required, and its absence raises an argument error naming
                // the missing key.
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "InternalFunctionWebhookDTOObject");
            }
        }

        public ICommand AddCommand => this.CreateCommand(OnAddAsync);

        private async Task OnAddAsync()
        {
            // A blank header name ends the command without navigating, so the user stays on the
            // page.
            if (ContentEncoding.IsEmpty())
            {
                return;
            }

            var testvalidator = new AdditionalHttpHeadersValidator();

            // Validation runs on a one-entry dictionary holding just the entered pair. A failure
            // also returns without navigating.
            if (!testvalidator.IsValid(null, new Dictionary<string, string>() { { ContentEncoding, ContentValue } }))
            {
                return;
            }

            var nav = new NavigationParameters
            {
                { "AdditionalHeader", new KeyValuePair<string, string>(ContentEncoding, ContentValue) }
            };

            // The original pair is sent back only in edit mode. For example, editing
            // ("Accept","json") to ("Accept","xml") returns both pairs.
            if (!string.IsNullOrEmpty(UneditedPair.Key))
            {
                if (!string.IsNullOrEmpty(UneditedPair.Value))
                {
                    nav.Add("UnchangedHeader", new KeyValuePair<string, string>(UneditedPair.Key, UneditedPair.Value));
                }
            }

            await NavigationService.GoBackAsync(nav).ConfigureAwait(true);
        }
    }
}
