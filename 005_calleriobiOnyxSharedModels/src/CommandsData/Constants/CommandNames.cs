/*
 * Gathers command names as string constants, each field mapping a C# name to a camelCase text
 * value. Code that builds a command and code that matches one can use these fields instead of
 * literals, so both use the same spelling. The fields are const, so the compiler copies each value
 * into every assembly that reads it. A changed value therefore takes effect in those assemblies
 * only after they are recompiled. Every value is distinct, so a received name maps back to exactly
 * one field.
 */
namespace callerio.biOnyx.Shared.Models.CommandsData.Constants
{
    public static class CommandNames
    {
        /// <summary>
        /// The text and the field name differ here (getNumOfRelais), so search by value when
        /// tracing a received command.
        /// </summary>
        public const string GetNumRelais = "getNumOfRelais";
        public const string GetAvailableWifis = "getAvailableWifis";
        /// <summary>
        /// setWifiSettings is a prefix of setWifiSettingsForce, so matching must compare whole
        /// strings, not prefixes.
        /// </summary>
        public const string SetWifiSettings = "setWifiSettings";
        public const string SetWifiSettingsForce = "setWifiSettingsForce";
        /// <summary>
        /// The text reads getProvisioningDevice, spelled differently from the field name.
        /// </summary>
        public const string GetProvosioningDevice = "getProvisioningDevice";
        public const string GetWifiConnectionInfo = "getWifiConnectionInfo";
        public const string FinishOnboarding = "finishOnboarding";
        /// <summary>
        /// The text uses a lowercase m (finishLocalmodeOnboarding), so a case-sensitive match on
        /// finishLocalModeOnboarding would not find it.
        /// </summary>
        public const string FinishLocalModeOnboarding = "finishLocalmodeOnboarding";
        public const string SetOnboardingMode = "setOnboardingMode";
        public const string SetSerialNumber = "setSerialNumber";
        public const string GetSerialNumber = "getSerialNumber";
        public const string StartProduction = "startProduction";
        public const string GetProductionState = "getProductionState";
        public const string GetUpdateState = "getUpdateState";
        public const string GetSwVersion = "getSwVersion";
        public const string GetHwVersion = "getHwVersion";
        public const string GetDeviceInfo = "getDeviceInfo";
        public const string SetDeviceInfo = "setDeviceInfo";
        public const string GetProductionConfig = "getProductionConfig";
        public const string SetProductionConfig = "setProductionConfig";
        public const string AuthorizeUpdate = "authorizeUpdate";
        public const string SetCertificate = "setCertificate";
        public const string NotifyCsrForbidden = "notifyCsrForbidden";
        public const string GetConnectionInfo = "getConnectionInfo";
        public const string GetPublicKey = "getPublicKey";
        public const string GetOwningChallenge = "getOwningChallenge";
        public const string SetSystemKey = "setSystemKey";
        public const string SetTimeZone = "setTimeZone";
        public const string RestartDevice = "restartDevice";
        /// <summary>
        /// Several field names from here on are longer than their texts, e.g. ExecuteAction is
        /// execAction and FactoryReset is resetFactoryDefault.
        /// </summary>
        public const string ExecuteAction = "execAction";
        public const string ExecuteApiCall = "execApiCall";
        public const string FactoryReset = "resetFactoryDefault";
        public const string StartEnrollment = "startAPEnroll";
        public const string UnlockTemporaryAccess = "unlockTemporaryAccess";
        public const string RemoveTemporaryAccess = "removeTemporaryAccess";
        public const string GetStatus = "getStatus";
        public const string EnableFingerImageTransmission = "enableFingerImageTransmission";
        public const string SetSensorRotFlip = "setSensorRotFlip";
        public const string SetSignalizationSetting = "setSignalizationSetting";
        public const string SetRuleLogic = "setRuleLogic";
        public const string GetActiveRuleLogic = "getActiveRuleLogic";
        public const string SetDateTime = "setDateTime";
        public const string UpdateTokenLists = "updateTokenLists";
        public const string GetReplaceTokenList = "getReplaceTokenList";
        public const string IssueToken = "issueToken";
        public const string FileServerRequest = "fileServerRequest";
        public const string GetFwUpdateMetadata = "getFwUpdateMetadata";
        /// <summary>
        /// The enrollment commands use an AP abbreviation in their text, e.g. confAPEnrollResult
        /// and getSavedAPs, unlike their field names.
        /// </summary>
        public const string ConfirmAccessPropertyEnrollment = "confAPEnrollResult";
        public const string DeleteAccessProperties = "deleteAP";
        public const string GetAccessPropertyEnrollmentState = "getAPEnrollState";
        public const string QuitAccessPropertyEnrollment = "quitAPEnroll";
        public const string GetStoredAccessProperties = "getSavedAPs";
        public const string GetLocalUpdateState = "getLocalUpdateState";
        public const string StartLocalUpdate = "startLocalUpdate";
        public const string GetMissingChunks = "getMissingChunks";
        public const string EnableBleUpdateService = "enableBleUpdateService";
        public const string DisableBleUpdateService = "disableBleUpdateService";
    }
}
