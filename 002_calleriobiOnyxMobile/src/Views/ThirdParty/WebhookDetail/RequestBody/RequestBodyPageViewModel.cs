/*
 * Loads a webhook's request body content and content type from navigation parameters into bindable
 * properties. It lets the page edit them, then on save validates a new BodyDTO and returns it to
 * the previous page. Initialize must run first for the fields to be prefilled, and a missing
 * webhook parameter throws.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.Errors;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.WebhookDetail.RequestBody
{
    public class RequestBodyPageViewModel : PageViewModel, IInitialize
    {
        #region Fields

        private string contentType = default;
        private string content = default;
        #endregion Fields

        #region Ctors

        public RequestBodyPageViewModel(IBaseServices baseServices) : base(baseServices)
        {
        }
        #endregion Ctors

        public string ContentType { get => contentType; set => SetProperty(ref contentType, value); }
        public string Content { get => content; set => SetProperty(ref content, value); }

        public void Initialize(INavigationParameters parameters)
        {
            // A missing key or a value of another type both go to the else branch.
            if (parameters.TryGetValue("InternalFunctionWebhookDTOObject", out InternalFunctionWebhookDTO webhookDTO))
            {
                // A webhook with no body leaves both properties null, so the page opens empty.
                if (webhookDTO.Definition.Body == null)
                    return;

                Content = webhookDTO.Definition.Body.Content;
                ContentType = webhookDTO.Definition.Body.ContentType;
            }
            else
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "InternalFunctionWebhookDTOObject");
        }

        #region Commands

        public ICommand SaveCommand => this.CreateCommand(OnSaveAsync);
        
        private async Task OnSaveAsync()
        {
            var bodyDto = new BodyDTO
            {
                Content = Content,
                ContentType = ContentType
            };

            var validationResult = new BodyDTOValidator().Validate(bodyDto);

            // Invalid input keeps the user on this page, and nothing is reported here.
            if (!validationResult.IsValid)
                return;

            // The previous page reads the edited body under the "BodyDto" key.
            var navigationParams = new NavigationParameters { { "BodyDto", bodyDto } };

            await NavigationService.GoBackAsync(navigationParams)
                .ConfigureAwait(true);
        }
        #endregion Commands
    }
}
