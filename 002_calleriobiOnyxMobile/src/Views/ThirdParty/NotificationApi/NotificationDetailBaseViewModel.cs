/*
 * Loads, edits and saves one notification hook for the current system. InitializeAsync reads
 * either a hook summary or an integration name from the navigation parameters, and
 * HandleInitializeAsync turns that into Webhook. It does so by decrypting the stored definition
 * with the system's third-party key, or else by building a default hook. Only after loading does
 * the view model listen to its own PropertyChanged, so that later FunctionName edits are copied
 * into Webhook.Name until Destroy removes the handler. Saving validates the hook, then creates or
 * updates it, invalidates the hook cache, refreshes device rules in the background, publishes a
 * reload event and navigates back with the hook id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Events;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.NotificationApi ;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Shared.Models.DTO.NotificationAPI;
using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Shared.Helpers.HelperTypes;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using Prism.Events;
using Prism.Navigation;
using Shiny;
using callerio.biOnyx.Shared.Models.Extensions;
using FluentValidation;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.NotificationApi
{
  /// <summary>
  /// Base view model whose virtual Handle* methods, OnSaveAsync, ValidateWebhookAsync and
  /// AdditionalValidationsAsync let derived pages extend loading, validation and saving.
  /// </summary>
  public class NotificationDetailBaseViewModel : PageViewModel, IInitializeAsync
  {
    private readonly ISystemServiceClient systemServiceClient;
    private readonly IAppStateService appStateService;

    private readonly IEventAggregator eventAggregator;

    public NotificationDetailBaseViewModel(
      IBaseServices baseServices,
      INotificationHookServiceClient notificationHookServiceClient,
      ISystemServiceClient systemServiceClient,
      IAppStateService appStateService,
      IDeviceRulesServiceClient deviceRulesServiceClient,
      IEventAggregator eventAggregator)
      : base(baseServices)
    {
      this.NotificationHookServiceClient = notificationHookServiceClient ?? throw new ArgumentNullException(nameof(notificationHookServiceClient));
      this.systemServiceClient = systemServiceClient ?? throw new ArgumentNullException(nameof(systemServiceClient));
      this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
      this.DeviceRulesServiceClient = deviceRulesServiceClient ?? throw new ArgumentNullException(nameof(deviceRulesServiceClient));
      this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
    }

    /// <summary>
    /// Forwards every property change to the virtual HandlePropertyChanged; the handler is attached
    /// only at the end of InitializeAsync.
    /// </summary>
    private void NotificationDetailPageViewModel_PropertyChanged(
      object sender,
      PropertyChangedEventArgs e)
    {
      this.HandlePropertyChanged(e.PropertyName);
    }

    public INotificationHookServiceClient NotificationHookServiceClient { get; }

    public IDeviceRulesServiceClient DeviceRulesServiceClient { get; }

    /// <summary>
    /// The hook being edited; every branch of HandleInitializeAsync assigns it,
    /// HandlePropertyChanged mutates it in place and OnSaveAsync sends this same instance.
    /// </summary>
    private NotificationHookDto webhook;

    public NotificationHookDto Webhook
    {
      get => this.webhook;
      set => this.SetProperty(ref this.webhook, value);
    }

    private string functionName;

    public string FunctionName
    {
      get => this.functionName;
      set
      {
        // Any assignment, even of the same text, clears the invalid flag, so editing the name
        // hides an error shown for the previous value.
        this.SetProperty(ref this.functionName, value);
        this.IsFunctionNameInvalid = false;
      }
    }

    private string functionNameValidationErrorText;

    public string FunctionNameValidationErrorText
    {
      get => this.functionNameValidationErrorText;
      set => this.SetProperty(ref this.functionNameValidationErrorText, value);
    }

    private bool isFunctionNameInvalid;

    public bool IsFunctionNameInvalid
    {
      get => this.isFunctionNameInvalid;
      set => this.SetProperty(ref this.isFunctionNameInvalid, value);
    }

    /// <summary>
    /// True only when DefaultNotificationHook built Webhook; HandleInitializeAsync resets it to
    /// false before choosing a source.
    /// </summary>
    private bool isNewWebhook;

    public bool IsNewWebhook
    {
      get => this.isNewWebhook;
      set => this.SetProperty(ref this.isNewWebhook, value);
    }

    /// <summary>
    /// Whole seconds from now until Webhook.ExpiresAt, or 0 when the hook has no expiry.
    /// </summary>
    private int? expiresIn;

    public int? ExpiresIn
    {
      get => this.expiresIn;
      set => this.SetProperty(ref this.expiresIn, value);
    }

    private string expiresAtDisplayText;

    public string ExpiresAtDisplayText
    {
      get => this.expiresAtDisplayText;
      set => this.SetProperty(ref this.expiresAtDisplayText, value);
    }

    private SystemLimitsDto systemLimits;

    public SystemLimitsDto SystemLimits
    {
      get => this.systemLimits;
      set => this.SetProperty(ref this.systemLimits, value);
    }

    public IEnumerable<InternalFunctionWebhookSummaryDTO> AllFunctionWebhooks { get; set; }

    public async Task InitializeAsync(INavigationParameters parameters)
    {
      NotificationHookSummaryDto parameter1;
      // The same key carries a NotificationHookSummaryDto here, while OnSaveAsync sends back only
      // the hook id under it. A missing key leaves the local null, which moves
      // HandleInitializeAsync on to the integration-name branch.
      parameters.TryGetValue<NotificationHookSummaryDto>("InternalFunctionWebhookSummaryDTOObject", out parameter1);
      string parameter2;
      parameters.TryGetValue<string>("IntegrationName", out parameter2);
      await this.HandleInitializeAsync(parameter1, parameter2).ConfigureAwait(true);
      // Attached after loading, so the FunctionName assignment made during HandleInitializeAsync
      // does not run HandlePropertyChanged.
      this.PropertyChanged += new PropertyChangedEventHandler(this.NotificationDetailPageViewModel_PropertyChanged);
    }

    /// <summary>
    /// Sources are tried in order: the summary's stored hook, then the first hook whose
    /// IntegrationName equals integratorName, then a new default hook.
    /// </summary>
    protected virtual async Task HandleInitializeAsync(NotificationHookSummaryDto notificationHookSummaryDTO, string integratorName)
    {
      this.IsNewWebhook = false;
      if (notificationHookSummaryDTO != null)
      {
        // NotificationHookId.Value throws if the summary carries no id; the decrypted definition
        // is then merged with the summary's own fields.
        EncryptedNotificationHookDto encryptedFunctionWebhookDto = await this.NotificationHookServiceClient.GetEncryptedNotificationHookAsync(notificationHookSummaryDTO.NotificationHookId.Value).ConfigureAwait(true);
        NotificationHookSummaryDto notificationHookSummaryDto = notificationHookSummaryDTO;
        NotificationHookDefinitionDto functionWebhookDefinitionAsync = await this.DecryptFunctionWebhookDefinitionAsync(encryptedFunctionWebhookDto).ConfigureAwait(true);
        this.Webhook = notificationHookSummaryDto.ToNotificationHookDto(functionWebhookDefinitionAsync);
      }
      else if (!string.IsNullOrEmpty(integratorName))
      {
        // The cache is cleared first so the lookup by integration name runs against a freshly
        // fetched list; the name match uses exact, case-sensitive string equality.
        NotificationHookServiceClient.InvalidateEncryptedNotificationHooksCache();
        EncryptedNotificationHookDto integratorNotificationHook = (await this.NotificationHookServiceClient.GetEncryptedNotificationHooksAsync().ConfigureAwait(true)).FirstOrDefault(h => h.IntegrationName == integratorName);

        if (integratorNotificationHook != null)
        {
          var t = integratorNotificationHook;
          NotificationHookDefinitionDto functionWebhookDefinitionAsync = await this.DecryptFunctionWebhookDefinitionAsync(integratorNotificationHook).ConfigureAwait(true);
          this.Webhook = t.ToNotificationHookDto(functionWebhookDefinitionAsync);
        }
        else
        {
          // No hook exists yet for this integration, so a default one is built, which also sets
          // IsNewWebhook.
          this.Webhook = this.DefaultNotificationHook();
        }
      }
      else
        this.Webhook = this.DefaultNotificationHook();
      // Webhook is non-null here in every branch.
      this.FunctionName = this.Webhook.Name;
      if (!this.Webhook.ExpiresAt.HasValue)
      {
        this.ExpiresIn = new int?(0);
      }
      else 
      {
        // The difference is cast to int, dropping the fraction: an expiry 90.7 seconds ahead gives
        // 90, and one already 30 seconds past gives -30.
        this.ExpiresIn = (int?) Webhook.ExpiresAt.Value.Subtract(DateTimeOffset.UtcNow).TotalSeconds;
      }
      this.ExpiresAtDisplayText = this.SetExpiresAtDisplayTextFromExpiresAt();
    }

    public override void OnNavigatedTo(INavigationParameters parameters) => this.HandleOnNavigatedTo(parameters);

    protected virtual void HandleOnNavigatedTo(INavigationParameters parameters)
    {
    }

    public override void Destroy()
    {
      base.Destroy();
      // Delegate equality compares target and method, so this new delegate instance removes the
      // one added in InitializeAsync.
      this.PropertyChanged -= new PropertyChangedEventHandler(this.NotificationDetailPageViewModel_PropertyChanged);
    }

    public ICommand EditDeviceCommand => this.LoadingCommand(new Func<Task>(this.OnEditDeviceAsync));

    public ICommand SaveCommand => this.LoadingCommand(new Func<Task>(this.OnSaveAsync));

    private async Task OnEditDeviceAsync() => await NavigationService.NavigateAsync("WebhookSelectDevicePage").ConfigureAwait(true);

    protected virtual async Task OnSaveAsync()
    {
      // A failed validation shows its Information text, or a generic input error when that is
      // empty, and nothing is saved.
      ValidationResponse validationResponse = await this.ValidateWebhookAsync().ConfigureAwait(true);
      if (!validationResponse.Successful)
      {
        await this.BaseServices.UserInteractionService.DisplayDialogAsync(Translations.Error, string.IsNullOrEmpty(validationResponse.Information) ? Translations.InputErrorMessage : validationResponse.Information, Translations.Ok).ConfigureAwait(true);
        return;
      }

      try
      {
        Guid? notificationHookId = this.Webhook.NotificationHookId;
        // A null or empty id means the hook was never stored, so it is created; otherwise the
        // existing hook is updated.
        if (!notificationHookId.HasValue || notificationHookId.GetValueOrDefault() == Guid.Empty)
          await this.NotificationHookServiceClient.CreateNotificationHookAsync(this.Webhook).ConfigureAwait(true);
        else
          await this.NotificationHookServiceClient.UpdateNotificationHookAsync(this.Webhook).ConfigureAwait(true);
        this.NotificationHookServiceClient.InvalidateEncryptedNotificationHooksCache();
        // The device rules refresh runs without being awaited, and the empty handler discards its
        // exceptions so they cannot fail the save.
        this.DeviceRulesServiceClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().SafeFireAndForget(ex => { });
        this.eventAggregator.GetEvent<ReloadDataEvent>().Publish();
      }
      catch (HttpRequestException ex)
      {
        // Network failures get a save-specific message; this catch has to stay ahead of the
        // general one, which covers every other exception.
        await this.BaseServices.UserInteractionService.DisplayErrorAsync(Translations.SaveFunctionErrorTitle, Translations.SaveFunctionErrorMessage, ex).ConfigureAwait(true);
        return;
      }
      catch (Exception ex)
      {
        await this.BaseServices.UserInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, ex).ConfigureAwait(true);
        return;
      }

      // Reached only after a successful save; the previous page receives the hook id under the key
      // InitializeAsync reads.
      NavigationParameters parameters = new NavigationParameters();
      parameters.Add("InternalFunctionWebhookSummaryDTOObject", this.Webhook.NotificationHookId);
      this.NavigationService.GoBackAsync(parameters);
    }

    /// <summary>
    /// Default hook for derived classes: always succeeds, so the base validation depends only on
    /// the name and the DTO validator.
    /// </summary>
    protected virtual Task<ValidationResponse> AdditionalValidationsAsync() => Task.FromResult<ValidationResponse>(new ValidationResponse()
    {
      Successful = true
    });

    protected async virtual Task<ValidationResponse> ValidateWebhookAsync()
    {
      // Checks short-circuit in order: an empty FunctionName fails first, then
      // NotificationHookDtoValidator on Webhook, and only then AdditionalValidationsAsync. None of
      // these failures set Information, so the generic message is shown.
      return this.FunctionName.IsEmpty() ? new ValidationResponse() { Successful = false } : (!new NotificationHookDtoValidator().Validate(this.Webhook).IsValid ? new ValidationResponse() { Successful = false } : await this.AdditionalValidationsAsync().ConfigureAwait(true));
    }

    protected virtual void HandlePropertyChanged(string propertyName)
    {
      // Only FunctionName changes are copied into Webhook.Name, keeping the name that is validated
      // and saved in step with the entry field; other property names are left to overrides.
      if (!propertyName.Equals("FunctionName", StringComparison.Ordinal))
        return;
      this.Webhook.Name = this.FunctionName;
    }

    private async Task<NotificationHookDefinitionDto> DecryptFunctionWebhookDefinitionAsync(
      EncryptedNotificationHookDto encryptedFunctionWebhookDto)
      {
        // Needs a current system id, because Value throws when there is none;
        // ConfigureAwait(false) is fine here because callers resume on their own context.
        ThirdPartyKeyDto thirdPartyKeyAsync = await this.systemServiceClient.GetThirdPartyKeyAsync(this.appStateService.GetCurrentSystemId().Value).ConfigureAwait(false);

        return await this.NotificationHookServiceClient.DecryptNotificationHookDefinitionAsync(encryptedFunctionWebhookDto, thirdPartyKeyAsync).ConfigureAwait(false);
      }

    private NotificationHookDto DefaultNotificationHook()
    {
      // Side effect: building the default marks the page as creating a new hook.
      this.IsNewWebhook = true;
      return new NotificationHookDto()
      {
        IntegrationName = "callerio bionyx",
        Name = "Notification Webhook",
        Definition = new NotificationHookDefinitionDto()
        {
          SecurityLevel = CallSecurityLevel.None,
          Authentication = new AuthenticationMethodDTO()
          {
            ApiAuthenticationType = AuthenticationMethodType.None
          },
          EndPoints = (IList<NotificationHookEndpointDto>) new List<NotificationHookEndpointDto>()
          {
            // The default has one POST endpoint per input type, finger and digital input, each
            // with a JSON body template whose $-delimited tokens are stored verbatim.
            new NotificationHookEndpointDto()
            {
              InputType = Shared.Models.RuleSets.InputType.Finger,
              Method = Shared.Models.DTO.ThirdParty.HttpMethod.Post,
              EndPoint = "/api/notification/finger",
              Body = new BodyDTO()
              {
                ContentType = "application/json",
                Content = "{\"type\": $INPUT_TYPE$, \"result\": $RESULT$, \"detail\": $RESULT_DETAIL$, \"time\": $DATE_TIME$, \"ctlDevId\": $CONTROLLER_DEVICE$, \"acqDevId\": $ACQUISITION_DEVICE$, \"params\": {\"userId\": $FT_USER_ID$, \"fingerIndex\": $FT_FINGER_INDEX$}}"
              }
            },
            new NotificationHookEndpointDto()
            {
              InputType = Shared.Models.RuleSets.InputType.DigitalInput,
              Method = Shared.Models.DTO.ThirdParty.HttpMethod.Post,
              EndPoint = "/api/notification/input",
              Body = new BodyDTO()
              {
                ContentType = "application/json",
                Content = "{\"type\": $INPUT_TYPE$, \"result\": $RESULT$, \"detail\": $RESULT_DETAIL$, \"time\": $DATE_TIME$, \"ctlDevId\": $CONTROLLER_DEVICE$, \"acqDevId\": $ACQUISITION_DEVICE$, \"params\": {\"inputNumber\": $DI_NR$, \"trigger\": $DI_TRIGGER$}}"
              }
            }
          }
        }
      };
    }

    /// <summary>
    /// Returns null when there is no expiry; otherwise it converts the expiry to local time,
    /// formats it as day.month.two-digit-year - 24-hour time, and inserts it into the translated
    /// ActiveUntil format string.
    /// </summary>
    protected string SetExpiresAtDisplayTextFromExpiresAt()
    {
      if (!this.Webhook.ExpiresAt.HasValue)
        return (string) null;
      string activeUntil = Translations.ActiveUntil;
      DateTimeOffset dateTimeOffset = Webhook.ExpiresAt.Value.ToLocalTime();
      string shortTimeString = dateTimeOffset.ToString("dd.MM.yy - HH:mm:ss");
      return string.Format(activeUntil, shortTimeString);
    }
  }
}
