/*
 * Collects the string names used to move between app screens and the keys under which values are
 * passed to them, grouped in nested static classes by feature area, most areas with their own
 * Parameters class of keys. Most page names are relative, a few start with a slash to mark a
 * rooted path, Back holds a parent-level step, and some embed a ready-made query string. Three
 * static methods pick or build a name at run time: one from platform text, one from a device
 * connection's ApiVersion, and one by appending an invitation Guid as a query value. Nothing here
 * holds state, so members can be used in any order.
 */
namespace callerio.biOnyx.Mobile.Constants
{
    using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
    using System;
    using Xamarin.Essentials;

    /// <summary>
    /// Every member is a compile-time constant or a pure static method. Because const values are
    /// copied into each calling assembly when that assembly is built, a changed string here reaches
    /// other assemblies only after they are rebuilt.
    /// </summary>
    public static class NavigationConstants
    {
        /// <summary>
        /// The leading slash makes this a rooted path rather than one resolved from the current
        /// page, as with HomeUserOverviewSelected, HomeDeviceOverviewSelected, UserWelcome and
        /// BionyxWelcome; the other page names in this class carry no slash.
        /// </summary>
        public const string Home = "/DashboardMainPage";
        /// <summary>
        /// The query value is the same text as UserOverviewSelected, written out again rather than
        /// built from it, so changing one of the two leaves the other as it was; the device variant
        /// on the next line works the same way with DeviceOverviewSelected.
        /// </summary>
        public const string HomeUserOverviewSelected = "/DashboardMainPage?selectedTab=UserOverviewPage";
        public const string HomeDeviceOverviewSelected = "/DashboardMainPage?selectedTab=DeviceOverviewPage";
        /// <summary>
        /// These three tab names and FunctionOverview are bare page names with no slash or query;
        /// only the user and device tabs also have a rooted Home variant above.
        /// </summary>
        public const string AccessPointOverviewSelected = "AccessPointOverviewPage";
        public const string UserOverviewSelected = "UserOverviewPage";
        public const string DeviceOverviewSelected = "DeviceOverviewPage";
        public const string FunctionOverview = "FunctionOverviewPage";

        public const string UserWelcome = "/UserWelcomePage";

        // Base User Specifics
        public const string FutureCostsInfoscreenPage = "FutureCostsInfoscreenPage";
        public const string AutomaticSignoutPage = "AutomaticSignoutPage";

        // Mode
        public const string ChooseMode = "ChooseModePage";

        /// <summary>
        /// Relative, unlike BionyxWelcome below, which carries a leading slash.
        /// </summary>
        public const string BionyxWelcomeNewDeviceLocalPage = "BionyxWelcomeNewDeviceLocalPage";

        public const string BionyxWelcome = "/BionyxWelcomePage";

        public const string UpdateRequired = "UpdateRequiredPage";
        public const string AccountRequired = "AccountRequiredPage";
        public const string ContinueOnboarding = "ContinueOnboardingPage";

        public const string AboutUs = "AboutUsPage";
        public const string AccessLogs = "AccessLogsSettingsPage";
        public const string Settings = "SettingsPage";
        public const string LmSettings = "LmSettingsPage";
        public const string SecuritySetting = "SecuritySettingPage";
        public const string SystemChoice = "SystemChoicePage";
        public const string UserLoggedOut = "UserLoggedOutPage";
        public const string TelemetryConsent = "TelemetryConsentPage";
        public const string AdjustTelemetryConsent = "AdjustTelemetryConsentPage";
        public const string SmartHomeConnection = "SmartHomeConnectionsPage";
        public const string MissingPinCodeError = "MissingPinCodeErrorPage";
        /// <summary>
        /// Embeds the query text ForOnboardingFlow=true by hand; the key matches
        /// Onboarding.Parameters.ForOnboardingFlow only because both are spelled the same, so
        /// renaming or changing that constant does not reach this string.
        /// </summary>
        public const string SystemChoiceForOnboardingFlow = "SystemChoicePage?ForOnboardingFlow=true";
        /// <summary>
        /// Adds a second flag after the first with an ampersand, giving two key-value pairs;
        /// CommingFromBackupWizardBool is likewise the same text as the Onboarding.Parameters
        /// constant of that name and is not linked to it.
        /// </summary>
        public const string SystemChoiceForBackupWizardFlow = "SystemChoicePage?ForOnboardingFlow=true&CommingFromBackupWizardBool=true";

        public const string NotificationCenter = "NotificationCenterPage";
        public const string NotificationSettings = "NotificationSettingsPage";

        public const string BackendVersionMismatch = "BackendVersionMismatchPage";
        public const string NotLoggedIn = "NotLoggedInPage";
        public const string InvalidOsVersion = "InvalidOsVersionPage";
        public const string IntegrityIssue = "IntegrityIssuePage";
        public const string IntegrityUnknown = "IntegrityUnknownPage";
        public const string ProhibitedSystemPage = "ProhibitedSystemPage";

        // movements
        public const string Back = "../";

        /// <summary>
        /// Names for the backup and restore screens; the two platform-specific backup pages are
        /// private, so callers outside this class reach them only through GetBackupPageForPlatform.
        /// </summary>
        public static class Backup
        {
            /// <summary>
            /// nameof yields only the identifier, so this is ICloudBackupPage.
            /// </summary>
            private const string ICloudBackup = nameof(ICloudBackup) + "Page";
            /// <summary>
            /// Unlike its neighbours the suffix is BackupPage, giving GoogleDriveBackupPage.
            /// </summary>
            private const string GoogleDrive = nameof(GoogleDrive) + "BackupPage";
            public const string BackupFailed = nameof(BackupFailed) + "Page";
            public const string QrCode = nameof(QrCode) + "Page";
            public const string QrTransfer = nameof(QrTransfer) + "Page";
            public const string DeactivateBackup = nameof(DeactivateBackup) + "Page";
            public const string WriteDownBackupCode = nameof(WriteDownBackupCode) + "Page";
            public const string NoBackupCode = nameof(NoBackupCode) + "Page";
            public const string CreateQRCode = nameof(CreateQRCode) + "Page";
            public const string RestoreFromAdminStart = nameof(RestoreFromAdminStart) + "Page";
            public const string SelectAdminUser = nameof(SelectAdminUser) + "Page";
            public const string NotifyAdmin = nameof(NotifyAdmin) + "Page";
            /// <summary>
            /// Written as a literal, so the page text, EnterRecoveryCodePage, differs from the
            /// constant's name.
            /// </summary>
            public const string EnterRestoreCode = "EnterRecoveryCodePage";
            public const string SendRecoveryCode = nameof(SendRecoveryCode) + "Page";
            public const string SendRecoveryCodeSuccess = nameof(SendRecoveryCodeSuccess) + "Page";

            /// <summary>
            /// Maps a platform label to the backup page for that platform by exact text match;
            /// there is no default page.
            /// </summary>
            public static string GetBackupPageForPlatform(string platform)
            {
                // Ordinal comparison is case-sensitive, so iOS gives ICloudBackupPage and Android
                // gives GoogleDriveBackupPage, while ios or ANDROID end in
                // FeatureNotSupportedException; a null platform raises NullReferenceException here
                // because Equals is called on the argument itself.
                if (platform.Equals("iOS", StringComparison.Ordinal)) { return ICloudBackup; }
                else if (platform.Equals("Android", StringComparison.Ordinal)) { return GoogleDrive; }
                else { throw new FeatureNotSupportedException(); }
            }

            /// <summary>
            /// Keys for values passed between backup screens; NextNavigationPath here has the same
            /// text as AccessPoint.Parameters.NextNavigationPath, so the two constants are
            /// interchangeable as strings.
            /// </summary>
            public static class Parameters
            {
                public const string OverrideInfoText = nameof(OverrideInfoText);
                public const string NextNavigationPath = nameof(NextNavigationPath);
                public const string SelectedAdmin = nameof(SelectedAdmin);
                public const string RequestGuid = nameof(RequestGuid);
                public const string RequestCode = nameof(RequestCode);
                public const string RequesterName = nameof(RequesterName);
            }
        }

        /// <summary>
        /// Onboarding screens with nested Device, Backup and Parameters classes; inside this class
        /// the names Device, Backup and Parameters refer to these nested classes, so the top-level
        /// ones of the same names need the NavigationConstants prefix from here.
        /// </summary>
        public static class Onboarding
        {
            public const string NameLocation = "NameLocationPage";
            public const string InviteElectrician = nameof(InviteElectrician) + "Page";
            public const string InviteElectricianSuccess = nameof(InviteElectricianSuccess) + "Page";
            public const string Welcome = nameof(Welcome) + "Page";
            public const string ConfirmEmail = nameof(ConfirmEmail) + "Page";
            /// <summary>
            /// A literal, so the page text LocalModeStartPage does not carry the Onboarding word of
            /// the constant's name; the next constant stores LocalModeDeviceInfoPage in the same
            /// way.
            /// </summary>
            public const string LocalModeOnboardingStart = "LocalModeStartPage";
            public const string LocalModeOnboardingDeviceInfo = "LocalModeDeviceInfoPage";
            /// <summary>
            /// The identifier already ends in Page, so nameof alone is used here instead of adding
            /// the suffix, as on the next two lines.
            /// </summary>
            public const string LocalModeInitializeDevicePage = nameof(LocalModeInitializeDevicePage);
            public const string LocalModeInitializeDeviceResultPage = nameof(LocalModeInitializeDeviceResultPage);
            public const string ComfortModeRequiredPage = nameof(ComfortModeRequiredPage);
            public const string SetupChoice = nameof(SetupChoice) + "Page";

            /// <summary>
            /// Screens for finding, connecting and setting up a device during onboarding; this is a
            /// different class from the top-level Device, and within Onboarding an unqualified
            /// Device means this one.
            /// </summary>
            public static class Device
            {
                public const string SelectDevice = nameof(SelectDevice) + "Page";
                public const string NoDeviceFound = nameof(NoDeviceFound) + "Page";
                public const string OnboardingMode = nameof(OnboardingMode) + "Page";
                public const string ConnectedDevice = nameof(ConnectedDevice) + "Page";
                public const string ChooseDeviceType = nameof(ChooseDeviceType) + "Page";
                public const string OnboardingSuccess = nameof(OnboardingSuccess) + "Page";
                public const string DeviceCurrentlyBeingReset = nameof(DeviceCurrentlyBeingReset) + "Page";
                public const string DeviceNotInRange = nameof(DeviceNotInRange) + "Page";
                /// <summary>
                /// Page text MoveNearXLinePage; the Parameters key MoveNearXLine below is a
                /// separate string without the suffix.
                /// </summary>
                public const string MoveNearXLinePage = nameof(MoveNearXLinePage);
                public const string NameDevice = nameof(NameDevice) + "Page";
                public const string AddToAccessPoint = nameof(AddToAccessPoint) + "Page";
                public const string AddToAccessPointChooseImage = nameof(AddToAccessPointChooseImage) + "Page";
                public const string RelaySetup = nameof(RelaySetup) + "Page";
                public const string EditRelayFunction = nameof(EditRelayFunction) + "Page";
                public const string AddAccessPointToRelay = nameof(AddAccessPointToRelay) + "Page";
                public const string NoBluetoothAdapterAvailable = nameof(NoBluetoothAdapterAvailable) + "Page";
                public const string NoConnectionToFingerprint = nameof(NoConnectionToFingerprint) + "Page";
                public const string ActivateActorCommissioningMode = nameof(ActivateActorCommissioningMode) + "Page";

                /// <summary>
                /// Network and cloud connection screens; most values follow the
                /// identifier-plus-Page pattern, while ErrorInfoPage uses nameof alone because its
                /// identifier already ends in Page.
                /// </summary>
                public static class Connectivity
                {
                    public const string ScanWifi = nameof(ScanWifi) + "Page";
                    public const string AvailableNetworks = nameof(AvailableNetworks) + "Page";
                    public const string NoNetworkFound = nameof(NoNetworkFound) + "Page";
                    public const string ChangeWifi = nameof(ChangeWifi) + "Page";
                    public const string ConnectToNetwork = nameof(ConnectToNetwork) + "Page";
                    public const string ConnectToCloud = nameof(ConnectToCloud) + "Page";
                    public const string ConnectAndReplaceToCloud = nameof(ConnectAndReplaceToCloud) + "Page";
                    public const string NoInternetConnection = nameof(NoInternetConnection) + "Page";
                    public const string NetworkConnectionFailed = nameof(NetworkConnectionFailed) + "Page";
                    public const string EthernetConnectionFailed = nameof(EthernetConnectionFailed) + "Page";
                    public const string EnterWifiPassword = nameof(EnterWifiPassword) + "Page";
                    public const string ConnectWithKnownWifi = nameof(ConnectWithKnownWifi) + "Page";
                    public const string WifiNetworkRequired = nameof(WifiNetworkRequired) + "Page";
                    public const string ErrorInfoPage = nameof(ErrorInfoPage);

                    /// <summary>
                    /// Chooses between the two connection pages from the connection's ApiVersion,
                    /// treating a missing connection the same as any nonzero version.
                    /// </summary>
                    public static string GetConnectToNetwork(IDeviceConnection deviceConnection)
                    {
                        // The null check comes first so a null connection is never dereferenced;
                        // only a non-null connection with ApiVersion 0 leads to
                        // ConnectToNetworkPage.
                        if (deviceConnection != null && deviceConnection.ApiVersion == 0)
                        {
                            return ConnectToNetwork;
                        }

                        // Reached for null and for every nonzero ApiVersion; for example version 1
                        // gives ConnectToCloudPage.
                        return ConnectToCloud;
                    }
                }

                /// <summary>
                /// Keys for onboarding device screens; two of them are literals whose text differs
                /// from the identifier, so trace their use by the stored text rather than the
                /// constant name.
                /// </summary>
                public static class Parameters
                {
                    public const string DeviceList = nameof(DeviceList);
                    /// <summary>
                    /// Key text is ChosenAccessPointsForRelay, without the Navigation ending of the
                    /// identifier; the next constant likewise stores ChosenRelayForEdit.
                    /// </summary>
                    public const string ChosenAccessPointsForRelayNavigation = "ChosenAccessPointsForRelay";
                    public const string ChosenRelayForEditNavigation = "ChosenRelayForEdit";
                    public const string RelayDurationChangedBool = nameof(RelayDurationChangedBool);
                    public const string RelayFunctions = nameof(RelayFunctions);
                    public const string ChoosenAccessPointForNamingDevice = nameof(ChoosenAccessPointForNamingDevice);
                    public const string FilterForController = nameof(FilterForController);
                    public const string UseSuggestedDeviceNames = nameof(UseSuggestedDeviceNames);
                    public const string IsGoingBackBool = nameof(IsGoingBackBool);
                    public const string FilterForDeviceType = nameof(FilterForDeviceType);
                    public const string CurrentRelayFunctionAccessPoints = nameof(CurrentRelayFunctionAccessPoints);
                    public const string MoveNearXLine = nameof(MoveNearXLine);
                    public const string EmergencyUpdate = nameof(EmergencyUpdate);
                    public const string NoDeviceConnectionFound = nameof(NoDeviceConnectionFound);
                }
            }

            /// <summary>
            /// Restore screens within onboarding; a separate class from the top-level Backup, which
            /// it hides by name inside Onboarding.
            /// </summary>
            public static class Backup
            {
                public const string ScanQrCodePage = nameof(ScanQrCodePage);
                public const string RestoreBackupPage = nameof(RestoreBackupPage);
                public const string ManualBackupRestorePage = nameof(ManualBackupRestorePage);
                public static class Parameters
                {
                    public const string QrcodeResult = nameof(QrcodeResult);
                }
            }

            /// <summary>
            /// Keys for the onboarding flow; ForOnboardingFlow and CommingFromBackupWizardBool
            /// repeat the query keys hard-coded in SystemChoiceForOnboardingFlow and
            /// SystemChoiceForBackupWizardFlow.
            /// </summary>
            public static class Parameters
            {
                /// <summary>
                /// The key is InvalidOsVersion, while the top-level page constant with the same
                /// identifier holds InvalidOsVersionPage, so the two are not interchangeable.
                /// </summary>
                public const string InvalidOsVersion = nameof(InvalidOsVersion);
                public const string ForOnboardingFlow = nameof(ForOnboardingFlow);
                public const string DeviceId = nameof(DeviceId);
                public const string DeviceIds = nameof(DeviceIds);
                public const string PrimaryDeviceSwVersion = nameof(PrimaryDeviceSwVersion);
                public const string CommingFromBackupWizardBool = nameof(CommingFromBackupWizardBool);
                /// <summary>
                /// nameof yields the plain identifier, so the key text is IDeviceConnection, the
                /// same as the interface name.
                /// </summary>
                public const string IDeviceConnection = nameof(IDeviceConnection);
                public const string Exception = nameof(Exception);
            }
        }

        /// <summary>
        /// Invitation screens; ConfirmInvitation is private and is exposed outside this class only
        /// with an invitation Guid attached, through GetConfirmInvitationPage.
        /// </summary>
        public static class Invitation
        {
            /// <summary>
            /// Puts the identifier in front of a longer suffix, giving SendInvitationPage;
            /// EnterInvitation below becomes EnterInvitationCodePage the same way.
            /// </summary>
            public const string Send = nameof(Send) + "InvitationPage";
            public const string SendSuccess = "SendInvitationSuccessPage";
            private const string ConfirmInvitation = nameof(ConfirmInvitation) + "Page";
            public const string EnterInvitation = nameof(EnterInvitation) + "CodePage";
            public const string EnterInvitationScan = nameof(EnterInvitationScan) + "Page";

            /// <summary>
            /// Concatenates page, question mark, key and Guid; the Guid becomes text through its
            /// default ToString format, lowercase hex digits in five hyphen-separated groups, so
            /// the result is ConfirmInvitationPage?confirmInvitationGuid= followed by 36
            /// characters. Parameters here resolves to Invitation.Parameters, the nearest class of
            /// that name, and no escaping is needed since that format holds only hex digits and
            /// hyphens.
            /// </summary>
            public static string GetConfirmInvitationPage(Guid invitationId) =>
                ConfirmInvitation + "?" + Parameters.ConfirmInvitationGuid + "=" + invitationId;

            /// <summary>
            /// Unlike most keys in this file, the first five are camelCase literals, while Token
            /// uses nameof and is PascalCase.
            /// </summary>
            public static class Parameters
            {
                public const string ConfirmInvitationGuid = "confirmInvitationGuid";
                public const string InvitationCode = "invitationCode";
                public const string ToEmail = "toEmail";
                public const string IsSupport = "isSupport";
                public const string InvitationId = "invitationId";
                /// <summary>
                /// Same text as the top-level Parameters.Token.
                /// </summary>
                public const string Token = nameof(Token);
            }
        }

        public static class AccessPoint
        {
            /// <summary>
            /// The page text is SelectIconPage, not derived from the constant name SelectType.
            /// </summary>
            public const string SelectType = "SelectIconPage";

            public static class Parameters
            {
                public const string SelectedAccessPointId = nameof(SelectedAccessPointId);
                public const string SelectedAccessPointName = nameof(SelectedAccessPointName);
                public const string SelectedType = nameof(SelectedType);
                public const string AssignedIdentificationDevice = nameof(AssignedIdentificationDevice);
                public const string RefreshDevices = nameof(RefreshDevices);
                public const string AccessPointDetails = nameof(AccessPointDetails);
                /// <summary>
                /// Same key text as Backup.Parameters.NextNavigationPath.
                /// </summary>
                public const string NextNavigationPath = nameof(NextNavigationPath);
            }
        }

        public static class AccessProperty
        {
            public const string ChooseAccessPoint = "ChooseAccessPointPage";
            public const string MoveToAccessPoint = "MoveToAccessPointPage";
            public const string ChooseAccessPropertyType = nameof(ChooseAccessPropertyType) + "Page";
            /// <summary>
            /// Concatenation gives AssignedFunctionsPage.
            /// </summary>
            public const string Functions = "Assigned" + nameof(Functions) + "Page";

            public static class Enrollment
            {
                public const string EnrollmentHint = nameof(EnrollmentHint) + "Page";

                public static class Parameters
                {
                    public const string EnrollmentData = nameof(EnrollmentData);
                    public const string NotificationConnectionInfo = nameof(NotificationConnectionInfo);
                    public const string SessionId = nameof(SessionId);
                    /// <summary>
                    /// Adds a DTO suffix, so the key is EnrollmentNotificationDTO rather than the
                    /// bare identifier.
                    /// </summary>
                    public const string EnrollmentNotification = nameof(EnrollmentNotification) + "DTO";
                }
            }

            public static class FingerPrint
            {
                public const string ChooseFinger = nameof(ChooseFinger) + "Page";
                /// <summary>
                /// Written as literals with a lowercase p in Fingerprint, unlike the enclosing
                /// class name.
                /// </summary>
                public const string EnrollFingerPrint = "EnrollFingerprintPage";
                public const string EnrollFingerPrintSuccess = "EnrollFingerprintSuccessPage";
                public const string EnrollFingerPrintFailed = "EnrollFingerprintFailedPage";
                public const string EnrollFingerPrintFailedDuplicateFound = "EnrollFingerprintFailedDuplicateFoundPage";
                /// <summary>
                /// Inside FingerPrint, nameof(FingerPrint) names the enclosing class, so the result
                /// is FingerPrintOverviewPage with a capital P.
                /// </summary>
                public const string Overview = nameof(FingerPrint) + nameof(Overview) + "Page";

                public static class Parameters
                {
                    public const string SelectedAccessProperty = nameof(SelectedAccessProperty);
                    public const string DisableNavigatingOnDone = nameof(DisableNavigatingOnDone);
                }
            }

            public static class Smartphone
            {
                /// <summary>
                /// Gives AddSmartphonePage; SmartphonePage below is the class name with only the
                /// Page suffix.
                /// </summary>
                public const string AddSmartphone = "Add" + nameof(Smartphone) + "Page";
                public const string SmartphonePage = nameof(Smartphone) + "Page";

                public static class Parameters
                {
                    public const string IsSmartphoneAssignment = nameof(IsSmartphoneAssignment);
                    public const string IsCreateUserWizard = nameof(IsCreateUserWizard);
                }
            }
        }

        public static class Admin
        {
            public const string AddToGroup = "AddAdminToGroupPage";
            public const string Edit = nameof(Edit) + "AdminPage";
            public const string EditEmail = nameof(EditEmail) + "Page";
            public const string EditPermissions = nameof(EditPermissions) + "Page";
            /// <summary>
            /// The three Delete pages wrap the class name: DeleteAdminDonePage,
            /// DeleteAdminConfirmationPage and DeleteAdminEmailCheckPage.
            /// </summary>
            public const string DeleteDone = "Delete" + nameof(Admin) + "DonePage";
            public const string DeleteAdminConfirmation = "Delete" + nameof(Admin) + "ConfirmationPage";
            public const string DeleteAdminEmailCheck = "Delete" + nameof(Admin) + "EmailCheckPage";

            public static class Parameters
            {
                public const string CanAddAministrator = nameof(CanAddAministrator);
            }
        }

        public static class Device
        {
            /// <summary>
            /// Literal DeviceDetailPage, singular, while the key DeviceDetails in Parameters below
            /// is a separate string.
            /// </summary>
            public const string DeviceDetails = "DeviceDetailPage";
            public const string DeviceFunctionAssignmentsPage = nameof(DeviceFunctionAssignmentsPage);
            public const string FingerAssignmentOverviewPage = nameof(FingerAssignmentOverviewPage);
            public const string EditDevice = nameof(EditDevice) + "Page";
            public const string DeviceInformation = nameof(DeviceInformation) + "Page";
            public const string BackgroundUpdatePage = nameof(BackgroundUpdatePage);
            /// <summary>
            /// Literal text UpdateProgressPage without the Device prefix; UpdateResultPage on the
            /// next line is stored the same way.
            /// </summary>
            public const string DeviceUpdateProgressPage = "UpdateProgressPage";
            public const string DeviceUpdateResultPage = "UpdateResultPage";
            public const string BleUpdateCenterPage = nameof(BleUpdateCenterPage);
            public const string ConnectedDevices = nameof(ConnectedDevices) + "Page";
            public const string DeviceFunctions = nameof(DeviceFunctions) + "Page";
            public const string DeviceRestore = nameof(DeviceRestore) + "Page";
            public const string DeviceFunctionDetail = nameof(DeviceFunctionDetail) + "Page";
            public const string ChangeDeviceConnection = nameof(ChangeDeviceConnection) + "Page";
            public const string WifiSettings = nameof(WifiSettings) + "Page";
            public const string WifiSettingsSuccess = "WifiSettingsSuccessPage";
            public const string Signaling = nameof(Signaling) + "Page";
            public const string ConnectWithTokenPage = nameof(ConnectWithTokenPage);
            public const string ReconnectPage = nameof(ReconnectPage);
            public const string SearchDeviceForInvitation = "SearchDeviceForInvitationPage";
            public const string SearchDeviceForOnboarding = "SearchDeviceForOnboardingPage";
            public const string SearchDeviceForReconnect = "SearchDeviceForReconnectPage";
            public const string SearchDeviceForWifiChange = "SearchDeviceForWifiChangePage";
            public const string SearchDeviceForBleUpdatePage = nameof(SearchDeviceForBleUpdatePage);
            public const string DeviceNotConnectablePage = nameof(DeviceNotConnectablePage);

            public static class Parameters
            {
                /// <summary>
                /// Key text ends in Id, not ID as in the identifier.
                /// </summary>
                public const string SelectedDeviceID = "SelectedDeviceId";
                public const string SelectedDevice = nameof(SelectedDevice);
                public const string ConnectedDevices = nameof(ConnectedDevices);
                public const string KnownConnectedDevices = nameof(KnownConnectedDevices);
                public const string FoundDevices = nameof(FoundDevices);
                public const string SelectedFunction = nameof(SelectedFunction);
                public const string RefreshAccessPoints = nameof(RefreshAccessPoints);
                public const string SelectedDeviceName = nameof(SelectedDeviceName);
                /// <summary>
                /// Key text is written out by hand rather than with nameof, so it should be used
                /// through this constant and not retyped from the identifier.
                /// </summary>
                public const string AssignedAccessPoints = "AssignedAccessPoitns";
                public const string DeviceSynchronizationState = nameof(DeviceSynchronizationState);
                public const string DeviceConnectionState = nameof(DeviceConnectionState);
                public const string DeviceType = nameof(DeviceType);
                public const string DeviceDetails = nameof(DeviceDetails);
                public const string EnrolledFingers = nameof(EnrolledFingers);
                public const string AssignedAccessProperties = nameof(AssignedAccessProperties);
                public const string DeviceConnection = nameof(DeviceConnection);
                public const string FirmwareUpdateType = nameof(FirmwareUpdateType);
                public const string ReconnectToDifferentDevice = nameof(ReconnectToDifferentDevice);
                public const string ConnectionToken = nameof(ConnectionToken);
                public const string UpdateRequired = nameof(UpdateRequired);
                public const string SearchFromBluetooth = nameof(SearchFromBluetooth);
                public const string BackFromBluetooth = nameof(BackFromBluetooth);
                public const string ConnectionLost = nameof(ConnectionLost);
                public const string Reconnect = nameof(Reconnect);
                public const string EnterInvitation = nameof(EnterInvitation);
                public const string ErrorInfo = nameof(ErrorInfo);
                /// <summary>
                /// A literal equal to the identifier, so it holds the same text nameof would give.
                /// </summary>
                public const string SelectedDeviceFilter = "SelectedDeviceFilter";
            }
        }

        public static class Errors
        {
            /// <summary>
            /// The value is NoCloudConnectionPage; the identifier says Connected but the stored
            /// text says Connection.
            /// </summary>
            public const string NoCloudConnectedPage = "NoCloudConnectionPage";
        }

        public static class Function
        {
            public const string AssignFunctionInformation = "AssignFunctionInformationPage";
            public const string AssignFunctionsList = "AssignFunctionsListPage";
            public const string AssignFunctionSuccess = "AssignFunctionSuccessPage";
            public const string AssignFunctionFailed = "AssignFunctionFailedPage";
            public const string AssignFunctionEmpty = "AssignFunctionEmptyPage";

            public static class Parameters
            {
                public const string AssignedFunctions = nameof(AssignedFunctions);
                public const string TitleText = nameof(TitleText);
            }
        }

        public static class Logs
        {
            public const string LogsPage = nameof(LogsPage);
            public const string LogDetailsPage = nameof(LogDetailsPage);

            public static class Parameters
            {
                public const string LogOverview = nameof(LogOverview);
            }
        }

        public static class Migrate
        {
            public const string ConnectDeviceBionyxPage = nameof(ConnectDeviceBionyxPage);
            public const string ChangeToPlusPage = nameof(ChangeToPlusPage);
            public const string ResetDevicePage = nameof(ResetDevicePage);
            public const string SearchWifiPage = nameof(SearchWifiPage);
            public const string UpgradeToComfortModePage = nameof(UpgradeToComfortModePage);

            public static class Parameters
            {
                public const string WasReseted = nameof(WasReseted);
                public const string SerialNumber = nameof(SerialNumber);
                public const string AfterOnboarding = nameof(AfterOnboarding);
                /// <summary>
                /// Same key text as Device.Parameters.DeviceConnection.
                /// </summary>
                public const string DeviceConnection = nameof(DeviceConnection);
                public const string Location = nameof(Location);
                public const string CurrentSystemId = nameof(CurrentSystemId);
            }
        }

        /// <summary>
        /// Keys not tied to one feature area; Token here matches Invitation.Parameters.Token as
        /// text.
        /// </summary>
        public static class Parameters
        {
            public const string ForceReload = nameof(ForceReload);
            public const string IgnoreNoCloudConnection = nameof(IgnoreNoCloudConnection);
            public const string LoggedOut = nameof(LoggedOut);
            public const string AutomaticLogin = nameof(AutomaticLogin);
            public const string SkipBiometricLoginAndLoginDirectly = nameof(SkipBiometricLoginAndLoginDirectly);
            public const string NavigationParametersForSessionExpired = nameof(NavigationParametersForSessionExpired);
            public const string IsActive = nameof(IsActive);
            public const string DoLogin = nameof(DoLogin);
            public const string DoSignUp = nameof(DoSignUp);
            public const string DoSusi = nameof(DoSusi);
            public const string SignInFailedPage = nameof(SignInFailedPage);
            public const string NotLoggedInTitle = nameof(NotLoggedInTitle);
            public const string NotLoggedInMessage = nameof(NotLoggedInMessage);
            /// <summary>
            /// Key text is CancelInsteadOfSignUp, without the Boolean ending of the identifier.
            /// </summary>
            public const string CancelInsteadOfSignUpBoolean = "CancelInsteadOfSignUp";
            public const string BackNavigationPath = nameof(BackNavigationPath);
            public const string BackNavigationParameters = nameof(BackNavigationParameters);
            public const string Invitation = nameof(Invitation);
            public const string StartComfortMode = nameof(StartComfortMode);
            public const string Token = nameof(Token);
            /// <summary>
            /// The key Device has the same text as the names of the top-level and onboarding Device
            /// classes, but is only a string.
            /// </summary>
            public const string Device = nameof(Device);
        }

        public static class Person
        {
            /// <summary>
            /// Gives AddNewPersonPage.
            /// </summary>
            public const string Add = nameof(Add) + "NewPersonPage";
            /// <summary>
            /// Declared directly in Person rather than in a Parameters class; its value is the
            /// identifier text.
            /// </summary>
            public const string FilterCollectionUserEmails = nameof(FilterCollectionUserEmails);
        }

        public static class ReplaceDevice
        {
            public const string ReplaceDeviceStartPage = nameof(ReplaceDeviceStartPage);
        }

        public static class Support
        {
            public const string AcceptSupport = nameof(AcceptSupport) + "Page";
            public const string AdvancedSupport = nameof(AdvancedSupport) + "Page";
            public const string SuccessSupport = nameof(SuccessSupport) + "Page";

            public static class Parameters
            {
                public const string IsSysAdminBool = nameof(IsSysAdminBool);
                /// <summary>
                /// Key text ShowAdvancedPolicyNext, without the Bool ending.
                /// </summary>
                public const string ShowAdvancedPolicyNextBool = "ShowAdvancedPolicyNext";
                public const string AcceptSupportNextButtonText = nameof(AcceptSupportNextButtonText);
                public const string Notification = nameof(Notification);
                public const string AcceptSupportInfoText = nameof(AcceptSupportInfoText);
                public const string AcceptSupportTitle = nameof(AcceptSupportTitle);
            }
        }

        public static class ThirdParty
        {
            /// <summary>
            /// Every page name in this class is a literal, so none of them change if an identifier
            /// is renamed.
            /// </summary>
            public const string OwnHttpCalls = "OwnHttpCallsPage";
            public const string ExternalHttpCalls = "ExternalHttpCallsPage";
            public const string EditExternalWebhook = "EditExternalWebhookPage";
            public const string IntegrationWebhook = "IntegrationWebhooksPage";
            public const string WebhookDevice = "WebhookSelectDevicePage";
            public const string WebhookDetail = "WebhookDetailPage";
            public const string RequestBody = "RequestBodyPage";
            public const string RequestHeader = "RequestHeaderPage";
            public const string ConfirmUpdateRequest = "ConfirmUpdateRequestPage";
            public const string NotificationHookDetail = "NotificationDetailPage";
            public const string ExportSystemMappingPage = "ExportSystemMappingPage";
            public const string NotificationApiDataPrivacyStatementConfirmation = "NotificationApiDataPrivacyStatementConfirmationPage";

            public static class Parameters
            {
                public const string InternalFunctionWebhookSummaryDTOObject = nameof(InternalFunctionWebhookSummaryDTOObject);
                public const string InternalFunctionWebhookDTOObject = nameof(InternalFunctionWebhookDTOObject);
                public const string InternalFunctionWebhookDTOChangeObject = nameof(InternalFunctionWebhookDTOChangeObject);
                public const string AdditionalHeader = nameof(AdditionalHeader);
                public const string UnchangedHeader = nameof(UnchangedHeader);
                public const string BodyDto = nameof(BodyDto);
                /// <summary>
                /// The key text ActorDeviceId is unrelated to the identifier DeviceOverviewDTO, so
                /// trace uses of this key by its text.
                /// </summary>
                public const string DeviceOverviewDTO = "ActorDeviceId";
                public const string IntegrationName = nameof(IntegrationName);
                public const string AllWebhooks = nameof(AllWebhooks);
                public const string ForceDontGoBackAgainBool = nameof(ForceDontGoBackAgainBool);
                public const string ForceCheckNotificationApiActivation = nameof(ForceCheckNotificationApiActivation);
            }
        }

        public static class TimeSchedule
        {
            public const string TimeScheduleOverview = nameof(TimeScheduleOverview) + "Page";
            public const string TimeScheduleDetails = nameof(TimeScheduleDetails) + "Page";
            public const string EditTimeWindow = nameof(EditTimeWindow) + "Page";
            /// <summary>
            /// Reuses the TimeScheduleDetails identifier inside a longer name, giving
            /// AssignUsersToTimeScheduleDetailsPage.
            /// </summary>
            public const string AssignUsersToTimeScheduleDetails = "AssignUsersTo" + nameof(TimeScheduleDetails) + "Page";

            public static class Parameters
            {
                public const string TimeWindow = nameof(TimeWindow);
            }
        }

        public static class User
        {
            public const string AddUser = "AddUserPage";
            /// <summary>
            /// Page text AddToGroupPage, distinct from Admin.AddToGroup, which holds
            /// AddAdminToGroupPage.
            /// </summary>
            public const string AddUserToGroup = "AddToGroupPage";
            public const string AddUserSuccess = "AddUserSuccessPage";
            public const string AddUserFailed = "AddUserFailedPage";
            public const string AddNonSystemUser = "AddNonSystemUserPage";
            public const string UserDetails = "UserDetailPage";
            /// <summary>
            /// Gives EditUserPage; LmEdit below is a separate literal, EditLmUserPage.
            /// </summary>
            public const string Edit = nameof(Edit) + "UserPage";
            public const string LmEdit = "EditLmUserPage";
            public const string SetRights = nameof(SetRights) + "Page";
            public const string InvitationCodeLM = nameof(InvitationCodeLM) + "Page";

            public static class Parameters
            {
                public const string CanAddUser = nameof(CanAddUser);
                public const string SelectedUserId = nameof(SelectedUserId);
                public const string CurrentUser = nameof(CurrentUser);
                public const string UserDetails = nameof(UserDetails);
                public const string UserDetailsChanged = nameof(UserDetailsChanged);
                public const string AllowModification = nameof(AllowModification);
                /// <summary>
                /// Built from the AllowModification constant rather than from nameof, so the key is
                /// AllowModificationFunction and follows any change to that constant's value.
                /// </summary>
                public const string AllowFunctionsAssignment = AllowModification + "Function";
                public const string ExistingUser = nameof(ExistingUser);
                public const string AllowBluetoothOpening = nameof(AllowBluetoothOpening);
                public const string AllowDevicesPersons = nameof(AllowDevicesPersons);
            }
        }
    }
}
