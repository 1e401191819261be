/*
 * Fills the Prism container with the app's navigation targets. RegisterViews first passes the
 * registry to five grouped helpers, then registers the remaining pages one by one. All but one of
 * them are paired with a view model type. Each RegisterForNavigation call without a name makes the
 * page reachable under its class name, so renaming a page class changes the string callers must
 * navigate to. The method holds no state and makes no decisions; every page must be registered
 * before anything navigates to it.
 */
using Prism.Ioc;
using callerio.biOnyx.Mobile.Views.AccessPoint.Add.AddAccessPointFailed;
using callerio.biOnyx.Mobile.Views.AccessPoint.Add.AddAccessPointSuccess;
using callerio.biOnyx.Mobile.Views.AccessPoint.Add;
using callerio.biOnyx.Mobile.Views.AccessPoint.Details;
using callerio.biOnyx.Mobile.Views.AccessPoint.Devices.AddDevice;
using callerio.biOnyx.Mobile.Views.AccessPoint.Edit;
using callerio.biOnyx.Mobile.Views.AccessPoint;
using callerio.biOnyx.Mobile.Views.AppIntro;
using callerio.biOnyx.Mobile.Views.Dashboard.TabPages.AccessPointOverview;
using callerio.biOnyx.Mobile.Views.Dashboard.TabPages.FunctionOverview;
using callerio.biOnyx.Mobile.Views.Dashboard.TabPages.UserOverview;
using callerio.biOnyx.Mobile.Views.Dashboard;
using callerio.biOnyx.Mobile.Views.Error.NoCloudConnection;
using callerio.biOnyx.Mobile.Views.Function.AssignFunction.AssignFunctionEmpty;
using callerio.biOnyx.Mobile.Views.Function.AssignFunction.AssignFunctionFailed;
using callerio.biOnyx.Mobile.Views.Function.AssignFunction.AssignFunctionSuccess;
using callerio.biOnyx.Mobile.Views.Function.AssignFunction.InformationPage;
using callerio.biOnyx.Mobile.Views.Function.AssignFunction.List;
using callerio.biOnyx.Mobile.Views.Integrity;
using callerio.biOnyx.Mobile.Views.Logs;
using callerio.biOnyx.Mobile.Views.Migration;
using callerio.biOnyx.Mobile.Views.NotificationCenter.Settings;
using callerio.biOnyx.Mobile.Views.NotificationCenter;
using callerio.biOnyx.Mobile.Views.Onboarding.ChooseDeviceType;
using callerio.biOnyx.Mobile.Views.Onboarding.ContactElectrician;
using callerio.biOnyx.Mobile.Views.Onboarding.ContinueOnboarding;
using callerio.biOnyx.Mobile.Views.Onboarding.GoToDevice;
using callerio.biOnyx.Mobile.Views.Onboarding.MoveNearXLine;
using callerio.biOnyx.Mobile.Views.ProhibitedSystem;
using callerio.biOnyx.Mobile.Views.Replace;
using callerio.biOnyx.Mobile.Views.Restore.FromAdmin;
using callerio.biOnyx.Mobile.Views.Restore.SendCode;
using callerio.biOnyx.Mobile.Views.Restore;
using callerio.biOnyx.Mobile.Views.Settings.AboutUs;
using callerio.biOnyx.Mobile.Views.Settings.AccessLogs;
using callerio.biOnyx.Mobile.Views.Settings.Security;
using callerio.biOnyx.Mobile.Views.Settings.SmartHome;
using callerio.biOnyx.Mobile.Views.Settings.Support;
using callerio.biOnyx.Mobile.Views.Settings.TelemetryConsent;
using callerio.biOnyx.Mobile.Views.Settings;
using callerio.biOnyx.Mobile.Views.SystemChoice.SystemForbidden;
using callerio.biOnyx.Mobile.Views.TelemetryConsent;
using callerio.biOnyx.Mobile.Views.ThirdParty.ExternalHttpCalls.ConfirmUpdate;
using callerio.biOnyx.Mobile.Views.ThirdParty.ExternalHttpCalls.EditExternal;
using callerio.biOnyx.Mobile.Views.ThirdParty.ExternalHttpCalls;
using callerio.biOnyx.Mobile.Views.ThirdParty.NotificationApi;
using callerio.biOnyx.Mobile.Views.ThirdParty.OwnHttpCalls;
using callerio.biOnyx.Mobile.Views.ThirdParty.SystemMapping;
using callerio.biOnyx.Mobile.Views.ThirdParty.ThirdPartyIntegrations;
using callerio.biOnyx.Mobile.Views.ThirdParty.WebhookDetail.RequestBody;
using callerio.biOnyx.Mobile.Views.ThirdParty.WebhookDetail.RequestHeader;
using callerio.biOnyx.Mobile.Views.ThirdParty.WebhookDetail;
using callerio.biOnyx.Mobile.Views.ThirdParty.WebhookDevice;
using callerio.biOnyx.Mobile.Views.TimeSchedule;
using callerio.biOnyx.Mobile.Views.UpdateRequired;
using callerio.biOnyx.Mobile.Views.UserWelcome;
using callerio.biOnyx.Mobile.Views.Users.DeleteAdminConfirmation;
using callerio.biOnyx.Mobile.Views.Users.DeleteAdminDone;
using callerio.biOnyx.Mobile.Views.Users.DeleteAdminEmailCheck;
using callerio.biOnyx.Mobile.Views.Users.EditAdmin;
using callerio.biOnyx.Mobile.Views.Users.EditEmail;
using callerio.biOnyx.Mobile.Views.Users.EditLmUser;
using callerio.biOnyx.Mobile.Views.Users.EditPermissions;
using callerio.biOnyx.Mobile.Views.Users.EditUser;
using callerio.biOnyx.Mobile.Views.Users.NewAdmin.AddAdminToGroup;
using callerio.biOnyx.Mobile.Views.Users.NewAdmin.EditInvitation;
using callerio.biOnyx.Mobile.Views.Users.NewAdmin.InvitationCode;
using callerio.biOnyx.Mobile.Views.Users.NewAdmin.InvitationCodeLM;
using callerio.biOnyx.Mobile.Views.Users.NewAdmin.SendInvitation;
using callerio.biOnyx.Mobile.Views.Users.NewAdmin.SendInvitationSuccess;
using callerio.biOnyx.Mobile.Views.Users.NewPerson.Add;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Add;
using callerio.biOnyx.Mobile.Views.Users.NewUser.AddToGroup;
using callerio.biOnyx.Mobile.Views.Users.NewUser.AddUserFailed;
using callerio.biOnyx.Mobile.Views.Users.NewUser.AddUserSuccess;
using callerio.biOnyx.Mobile.Views.Users.NewUser.SetRights;
using callerio.biOnyx.Mobile.Views.Users.UserDetail;

namespace callerio.biOnyx.Mobile
{
    public static partial class AppRegistrations
    {
        /// <summary>
        /// Registers every page that is reached by navigation, together with its view model, under
        /// its type name. The grouped Register*Views methods come first; the pages they do not
        /// cover follow, ordered by their folder under Views.
        /// </summary>
        private static void RegisterViews(IContainerRegistry containerRegistry)
        {
            // The helpers get the same registry as the calls below, so a page belongs in one place
            // only; listing it in both makes a second registration under the same name.
            RegisterOnboardingViews(containerRegistry);
            RegisterAccessPointViews(containerRegistry);
            RegisterAccessPropertyViews(containerRegistry);
            RegisterDeviceViews(containerRegistry);
            RegisterComponents(containerRegistry);

            // The only page registered without a view model type; any view model it gets is not
            // bound by this call.
            containerRegistry.RegisterForNavigation<DashboardMainPage>();
            // The three overview pages come from the dashboard's TabPages folders and each gets
            // its own view model, so they resolve by name like any other page.
            containerRegistry.RegisterForNavigation<AccessPointOverviewPage, AccessPointOverviewPageViewModel>();
            containerRegistry.RegisterForNavigation<FunctionOverviewPage, FunctionOverviewPageViewModel>();
            containerRegistry.RegisterForNavigation<UserOverviewPage, UserOverviewPageViewModel>();

            // None of these page types is named in the usings above, so they must come from this
            // namespace, an enclosing one or a global using; moving them elsewhere needs a new
            // using here.
            containerRegistry.RegisterForNavigation<AutomaticSignoutPage, AutomaticSignoutPageViewModel>();
            containerRegistry.RegisterForNavigation<BackendVersionMismatchPage, BackendVersionMismatchPageViewModel>();
            containerRegistry.RegisterForNavigation<FutureCostsInfoscreenPage, FutureCostsInfoscreenPageViewModel>();
            containerRegistry.RegisterForNavigation<MissingPinCodeErrorPage, MissingPinCodeErrorPageViewModel>();
            containerRegistry.RegisterForNavigation<NotLoggedInPage, NotLoggedInPageViewModel>();
            containerRegistry.RegisterForNavigation<UserWelcomePage, UserWelcomePageViewModel>();

            // Like the group above, these pages need no using from the list.
            containerRegistry.RegisterForNavigation<BionyxWelcomeNewDeviceLocalPage, BionyxWelcomeNewDeviceLocalPageViewModel>();
            containerRegistry.RegisterForNavigation<BionyxWelcomePage, BionyxWelcomePageViewModel>();
            containerRegistry.RegisterForNavigation<ChooseModePage, ChooseModePageViewModel>();
            containerRegistry.RegisterForNavigation<UpgradeToComfortModePage, UpgradeToComfortModePageViewModel>();

            // Views.TelemetryConsent and Settings.TelemetryConsent share a folder name, but their
            // page classes differ (TelemetryConsentPage and AdjustTelemetryConsentPage), so their
            // navigation names stay distinct.
            containerRegistry.RegisterForNavigation<TelemetryConsentPage, TelemetryConsentPageViewModel>();

            containerRegistry.RegisterForNavigation<UpdateRequiredPage, UpdateRequiredPageViewModel>();

            containerRegistry.RegisterForNavigation<ProhibitedSystemPage, ProhibitedSystemPageViewModel>();

            // Two integrity pages with separate view models, registered under separate names.
            containerRegistry.RegisterForNavigation<IntegrityIssuePage, IntegrityIssuePageViewModel>();
            containerRegistry.RegisterForNavigation<IntegrityUnknownPage, IntegrityUnknownPageViewModel>();

            containerRegistry.RegisterForNavigation<NoCloudConnectionPage, NoCloudConnectionPageViewModel>();

            // Another page with no matching using, resolved the same way as the group near the
            // top.
            containerRegistry.RegisterForNavigation<UserLoggedOutPage, UserLoggedOutPageViewModel>();

            // These come from the Onboarding folders but are registered here one by one, alongside
            // RegisterOnboardingViews above.
            containerRegistry.RegisterForNavigation<ChooseDeviceTypePage, ChooseDeviceTypePageViewModel>();
            containerRegistry.RegisterForNavigation<ContactElectricianPage, ContactElectricianPageViewModel>();
            containerRegistry.RegisterForNavigation<ContinueOnboardingPage, ContinueOnboardingPageViewModel>();
            containerRegistry.RegisterForNavigation<GoToDevicePage, GoToDevicePageViewModel>();
            containerRegistry.RegisterForNavigation<MoveNearXLinePage, MoveNearXLinePageViewModel>();

            // Three more pages whose types are not named in the usings.
            containerRegistry.RegisterForNavigation<ChangeToPlusPage, ChangeToPlusPageViewModel>();
            containerRegistry.RegisterForNavigation<ConnectDeviceBionyxPage, ConnectDeviceBionyxPageViewModel>();
            containerRegistry.RegisterForNavigation<ResetDevicePage, ResetDevicePageViewModel>();

            // Pages about backups, QR codes and recovery codes; only the restore pages below have
            // their own usings (Restore, Restore.FromAdmin, Restore.SendCode).
            containerRegistry.RegisterForNavigation<BackupFailedPage, BackupFailedPageViewModel>();
            containerRegistry.RegisterForNavigation<CreateQRCodePage, CreateQRCodePageViewModel>();
            containerRegistry.RegisterForNavigation<DeactivateBackupPage, DeactivateBackupPageViewModel>();
            containerRegistry.RegisterForNavigation<GoogleDriveBackupPage, GoogleDriveBackupPageViewModel>();
            containerRegistry.RegisterForNavigation<ICloudBackupPage, ICloudBackupPageViewModel>();
            containerRegistry.RegisterForNavigation<NoBackupCodePage, NoBackupCodePageViewModel>();
            containerRegistry.RegisterForNavigation<QrCodePage, QrCodePageViewModel>();
            containerRegistry.RegisterForNavigation<QrTransferPage, QrTransferPageViewModel>();
            containerRegistry.RegisterForNavigation<WriteDownBackupCodePage, WriteDownBackupCodePageViewModel>();
            containerRegistry.RegisterForNavigation<EnterRecoveryCodePage, EnterRecoveryCodePageViewModel>();
            containerRegistry.RegisterForNavigation<NotifyAdminPage, NotifyAdminPageViewModel>();
            containerRegistry.RegisterForNavigation<RestoreFromAdminStartPage, RestoreFromAdminStartPageViewModel>();
            containerRegistry.RegisterForNavigation<SelectAdminUserPage, SelectAdminUserPageViewModel>();
            containerRegistry.RegisterForNavigation<SendRecoveryCodePage, SendRecoveryCodePageViewModel>();
            containerRegistry.RegisterForNavigation<SendRecoveryCodeSuccessPage, SendRecoveryCodeSuccessPageViewModel>();

            // Pages from the AccessPoint folders, including the device page under
            // AccessPoint.Devices.AddDevice, registered here in addition to
            // RegisterAccessPointViews above.
            containerRegistry.RegisterForNavigation<AccessPointDetailPage, AccessPointDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<AddAccessPointPage, AddAccessPointPageViewModel>();
            containerRegistry.RegisterForNavigation<AddAccessPointFailedPage, AddAccessPointFailedPageViewModel>();
            containerRegistry.RegisterForNavigation<AddAccessPointSuccessPage, AddAccessPointSuccessPageViewModel>();
            containerRegistry.RegisterForNavigation<EditAccessPointPage, EditAccessPointPageViewModel>();
            containerRegistry.RegisterForNavigation<AddDevicePage, AddDevicePageViewModel>();

            // Pages of the Function.AssignFunction folders, one per subfolder, each with its view
            // model.
            containerRegistry.RegisterForNavigation<AssignFunctionEmptyPage, AssignFunctionEmptyPageViewModel>();
            containerRegistry.RegisterForNavigation<AssignFunctionFailedPage, AssignFunctionFailedPageViewModel>();
            containerRegistry.RegisterForNavigation<AssignFunctionSuccessPage, AssignFunctionSuccessPageViewModel>();
            containerRegistry.RegisterForNavigation<AssignFunctionInformationPage, AssignFunctionInformationPageViewModel>();
            containerRegistry.RegisterForNavigation<AssignFunctionsListPage, AssignFunctionsListPageViewModel>();

            // The replace page comes from Views.Replace.
            containerRegistry.RegisterForNavigation<ReplaceDeviceStartPage, ReplaceDeviceStartPageViewModel>();

            // User and admin pages from the Users folders, grouped by subfolder: admin deletion,
            // editing, the NewAdmin invitation steps, then new person and new user.
            containerRegistry.RegisterForNavigation<DeleteAdminConfirmationPage, DeleteAdminConfirmationPageViewModel>();
            containerRegistry.RegisterForNavigation<DeleteAdminDonePage, DeleteAdminDonePageViewModel>();
            containerRegistry.RegisterForNavigation<DeleteAdminEmailCheckPage, DeleteAdminEmailCheckPageViewModel>();
            containerRegistry.RegisterForNavigation<EditAdminPage, EditAdminPageViewModel>();
            containerRegistry.RegisterForNavigation<EditEmailPage, EditEmailPageViewModel>();
            containerRegistry.RegisterForNavigation<EditLmUserPage, EditLmUserPageViewModel>();
            containerRegistry.RegisterForNavigation<EditPermissionsPage, EditPermissionsPageViewModel>();
            containerRegistry.RegisterForNavigation<EditUserPage, EditUserPageViewModel>();
            containerRegistry.RegisterForNavigation<AddAdminToGroupPage, AddAdminToGroupPageViewModel>();
            containerRegistry.RegisterForNavigation<EditInvitationPage, EditInvitationPageViewModel>();
            // Of the NewAdmin invitation code pages, only the LM one is registered in this method.
            containerRegistry.RegisterForNavigation<InvitationCodeLMPage, InvitationCodeLMPageViewModel>();
            containerRegistry.RegisterForNavigation<SendInvitationPage, SendInvitationPageViewModel>();
            containerRegistry.RegisterForNavigation<SendInvitationSuccessPage, SendInvitationSuccessPageViewModel>();
            containerRegistry.RegisterForNavigation<AddNewPersonPage, AddNewPersonPageViewModel>();
            containerRegistry.RegisterForNavigation<AddUserPage, AddUserPageViewModel>();
            containerRegistry.RegisterForNavigation<AddToGroupPage, AddToGroupPageViewModel>();
            containerRegistry.RegisterForNavigation<AddUserFailedPage, AddUserFailedPageViewModel>();
            containerRegistry.RegisterForNavigation<AddUserSuccessPage, AddUserSuccessPageViewModel>();
            containerRegistry.RegisterForNavigation<SetRightsPage, SetRightsPageViewModel>();
            containerRegistry.RegisterForNavigation<UserDetailPage, UserDetailPageViewModel>();

            // Time schedule pages from Views.TimeSchedule.
            containerRegistry.RegisterForNavigation<AssignUsersToTimeScheduleDetailsPage, AssignUsersToTimeScheduleDetailsPageViewModel>();
            containerRegistry.RegisterForNavigation<EditTimeWindowPage, EditTimeWindowPageViewModel>();
            containerRegistry.RegisterForNavigation<TimeScheduleDetailsPage, TimeScheduleDetailsPageViewModel>();
            containerRegistry.RegisterForNavigation<TimeScheduleOverviewPage, TimeScheduleOverviewPageViewModel>();

            // Log pages from Views.Logs.
            containerRegistry.RegisterForNavigation<LogDetailsPage, LogDetailsPageViewModel>();
            containerRegistry.RegisterForNavigation<LogsPage, LogsPageViewModel>();

            // Notification center pages; the settings page comes from the
            // NotificationCenter.Settings folder.
            containerRegistry.RegisterForNavigation<NotificationCenterPage, NotificationCenterPageViewModel>();
            containerRegistry.RegisterForNavigation<NotificationSettingsPage, NotificationSettingsPageViewModel>();

            // Settings pages: the two from the Settings folder itself, then one per subfolder
            // (AboutUs, AccessLogs, Security, SmartHome, three Support pages, TelemetryConsent).
            containerRegistry.RegisterForNavigation<LmSettingsPage, LmSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<SettingsPage, SettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<AboutUsPage, AboutUsPageViewModel>();
            containerRegistry.RegisterForNavigation<AccessLogsSettingsPage, AccessLogsSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<SecuritySettingPage, SecuritySettingPageViewModel>();
            containerRegistry.RegisterForNavigation<SmartHomeConnectionsPage, SmartHomeConnectionsPageViewModel>();
            containerRegistry.RegisterForNavigation<AcceptSupportPage, AcceptSupportPageViewModel>();
            containerRegistry.RegisterForNavigation<AdvancedSupportPage, AdvancedSupportPageViewModel>();
            containerRegistry.RegisterForNavigation<SuccessSupportPage, SuccessSupportPageViewModel>();
            containerRegistry.RegisterForNavigation<AdjustTelemetryConsentPage, AdjustTelemetryConsentPageViewModel>();

            // Third-party integration pages: external and own HTTP calls, the notification API,
            // system mapping, webhooks and their request body, header and device pages.
            containerRegistry.RegisterForNavigation<ConfirmUpdateRequestPage, ConfirmUpdateRequestPageViewModel>();
            containerRegistry.RegisterForNavigation<EditExternalWebhookPage, EditExternalWebhookPageViewModel>();
            containerRegistry.RegisterForNavigation<ExternalHttpCallsPage, ExternalHttpCallsPageViewModel>();
            containerRegistry.RegisterForNavigation<OwnHttpCallsPage, OwnHttpCallsPageViewModel>();
            containerRegistry.RegisterForNavigation<NotificationApiDataPrivacyStatementConfirmationPage, NotificationApiDataPrivacyStatementConfirmationPageViewModel>();
            containerRegistry.RegisterForNavigation<NotificationDetailPage, NotificationDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<ExportSystemMappingPage, ExportSystemMappingPageViewModel>();
            containerRegistry.RegisterForNavigation<IntegrationWebhooksPage, IntegrationWebhooksPageViewModel>();
            containerRegistry.RegisterForNavigation<WebhookDetailPage, WebhookDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<RequestBodyPage, RequestBodyPageViewModel>();
            containerRegistry.RegisterForNavigation<RequestHeaderPage, RequestHeaderPageViewModel>();
            // The last registration; a new page added here is navigable by its class name as soon
            // as this method has run.
            containerRegistry.RegisterForNavigation<WebhookSelectDevicePage, WebhookSelectDevicePageViewModel>();
        }
    }
}
