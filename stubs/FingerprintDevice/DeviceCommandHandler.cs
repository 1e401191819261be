// Stands in for the fingerprint device's JSON-RPC server: it answers each command the app sends
// (001's CommandsData) from the device's in-memory state, keeping what the app sets and reporting
// it back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetAvailableWifiNetworks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetConnectionInfo;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetDeviceInfo;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetHwVersion;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetLocalModeUpdateState;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetMissingChunks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetNumRelais;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetSerialNumber;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetStoredAccessProperties;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetSwVersion;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetWifiConnectionInfo;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.QuitAccessPropertyEnrollment;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.StartLocalUpdate;
using callerio.biOnyx.Shared.Encryption;
using callerio.biOnyx.Shared.JsonRpc;
using callerio.biOnyx.Shared.Models.CommandsData.ExecApiCall;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Relay;
using callerio.biOnyx.Shared.Models.IoT.Messages.Device.State;
using callerio.biOnyx.Shared.Models.IoT.Messages.Enrollment.Responses;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FingerprintDevice
{
    /// <summary>
    /// Where a command came in: the link it answers on and where its enrollment progress goes.
    /// </summary>
    internal interface ICommandContext
    {
        /// <summary>
        /// Sends an enrollment progress notification on the enrollment channel of this link.
        /// </summary>
        void SendEnrollmentNotification(string json);

        /// <summary>
        /// Reboots the device once the answer is out: the link drops and the app connects anew.
        /// </summary>
        void RestartAfterAnswer();

        /// <summary>
        /// The unit the link reaches: 0 the controller, FirmwareUpdateService.FingerprintUnitPosition
        /// the fingerprint unit over its own link.
        /// </summary>
        int Position { get; }
    }

    internal sealed class DeviceCommandHandler
    {
        private const string ExecApiCallMethod = "execApiCall";

        /// <summary>
        /// getProvisioningDevice's type for the fingerprint unit (10 is the controller).
        /// </summary>
        private const int FingerprintUnitProvisioning = 20;

        /// <summary>
        /// The secret the app seals the Wi-Fi password with in its secure onboarding.
        /// </summary>
        private const string SecureOnboardingSecret = "Callerio bionx app secure onboarding";

        private readonly DeviceState state;
        private readonly DeviceTokens tokens;
        private readonly ILogger logger;
        private readonly Dictionary<string, Func<JObject, IssuedToken, ICommandContext, JToken>> commands;
        private readonly RSA deviceKey = RSA.Create(2048);
        private EnrollmentRun enrollment;
        private int nextSessionId = 1;

        public DeviceCommandHandler(DeviceState state, ILoggerFactory loggerFactory)
        {
            this.state = state;
            tokens = new DeviceTokens(state);
            logger = loggerFactory.CreateLogger("FingerprintDevice.Commands");
            commands = new Dictionary<string, Func<JObject, IssuedToken, ICommandContext, JToken>>(StringComparer.Ordinal)
            {
                ["getDeviceInfo"] = (p, a, c) => Result(new GetDeviceInfoResult
                {
                    ProdDevTyp = state.ProdDevTyp,
                    ProdDevSubTyp = state.ProdDevSubTyp,
                    ProdDevLine = state.ProdDevLine,
                    ProdDevVar = state.ProdDevVar,
                    ProdDevSubVar = state.ProdDevSubVar,
                    ProdDevFeats = state.Options.ProdDevFeats,
                }),
                ["setDeviceInfo"] = SetDeviceInfo,
                ["getSerialNumber"] = (p, a, c) => Result(new GetSerialNumberResult { ProdSn = state.SerialNumbers.TryGetValue(Int(p, "prodSnTyp"), out string sn) ? sn : Int(p, "prodSnTyp") == 0 ? state.SerialNumber : null }),
                ["setSerialNumber"] = (p, a, c) =>
                {
                    state.SerialNumbers[Int(p, "prodSnTyp")] = Str(p, "prodSn");
                    return Ok();
                },
                ["getHwVersion"] = (p, a, c) => Result(new GetHwVersionResult { HwVersion = state.HardwareVersion }),
                ["getSwVersion"] = (p, a, c) => Result(new GetSwVersionResult { SwVersion = FirmwareUpdateService.SoftwareVersion(state, c?.Position ?? 0) }),
                ["getAvailableWifis"] = (p, a, c) => Result(new GetAvailableWifisResult { Networks = state.VisibleWifiNetworks.ToArray() }),
                ["setWifiSettings"] = (p, a, c) => SetWifi(Str(p, "ssid"), Str(p, "password"), Int(p, "encStandard")),
                ["setWifiSettingsForce"] = (p, a, c) => SetWifi(Str(p, "ssid"), Str(p, "password"), state.WifiEncStandard),
                ["getWifiConnectionInfo"] = (p, a, c) => Result(new GetWifiConnectionInfoResult
                {
                    Wifistate = (int)WifiStateOfLastSettings(),
                    Ssid = state.WifiSsid,
                    Rssi = VisibleNetwork(state.WifiSsid)?.Rssi,
                }),
                ["getConnectionInfo"] = (p, a, c) => Result(GetConnectionInfo()),
                ["setSystemKey"] = SetSystemKey,
                ["setOnboardingMode"] = (p, a, c) =>
                {
                    state.OnboardingMode = (OnboardingMode)Int(p, "onmode");
                    return Ok();
                },
                ["finishOnboarding"] = (p, a, c) => FinishOnboarding(false),
                ["finishLocalmodeOnboarding"] = (p, a, c) => FinishOnboarding(true),
                ["getOwningChallenge"] = (p, a, c) =>
                {
                    state.OwningChallenge = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
                    return new JObject { ["challenge"] = state.OwningChallenge };
                },
                ["getPublicKey"] = (p, a, c) => new JObject { ["key"] = Convert.ToBase64String(deviceKey.ExportRSAPublicKey()) },
                ["getProvisioningDevice"] = (p, a, c) => new JObject { ["provId"] = ProvisioningId(Int(p, "provTyp")) },
                ["getProductionConfig"] = (p, a, c) => new JObject { ["prodDevConf"] = state.ProductionConfig?.DeepClone() },
                ["setProductionConfig"] = (p, a, c) =>
                {
                    state.ProductionConfig = p?["prodDevConf"] as JObject;
                    return Ok();
                },
                ["getProductionState"] = (p, a, c) => new JObject { ["prodState"] = state.ProductionState, ["prodSubState"] = 0, ["message"] = null },
                ["startProduction"] = (p, a, c) =>
                {
                    state.ProductionState = 1;
                    return Ok();
                },
                ["setTimeZone"] = (p, a, c) =>
                {
                    state.TimeZone = Str(p, "tz");
                    return Ok();
                },
                ["setDateTime"] = SetDateTime,
                ["setSignalizationSetting"] = (p, a, c) =>
                {
                    state.Signalization[Int(p, "state")] = (uint)Math.Clamp(Int(p, "br"), 0, 100);
                    return Ok();
                },
                ["getNumOfRelais"] = (p, a, c) => Result(new GetNumRelaisResult { NrOfRelais = state.Relays.Length }),
                ["execAction"] = ExecAction,
                ["getStatus"] = (p, a, c) => Result(new GetStatusResponse
                {
                    IsSuccessful = true,
                    Result = new GetStatusResult
                    {
                        DeviceId = state.SerialNumber,
                        OnlineStatus = state.IsOnboarded && !state.IsLocalMode && state.WifiConnected ? DeviceOnlineStatus.Online : DeviceOnlineStatus.Offline,
                        FirmwareVersion = state.SoftwareVersion,
                        WifiState = state.WifiSsid == null ? WifiState.NotConnected : state.WifiConnected ? WifiState.ConnectionToWifiSuccessfull : WifiState.ConnectionFailed,
                    },
                }),
                ["issueToken"] = IssueToken,
                ["updateTokenLists"] = UpdateTokenList,
                ["getReplaceTokenList"] = (p, a, c) => new JObject { ["replaceList"] = JObject.FromObject(state.ReplaceTokenList) },
                ["startAPEnroll"] = StartEnrollment,
                ["getAPEnrollState"] = GetEnrollmentState,
                ["confAPEnrollResult"] = ConfirmEnrollment,
                ["quitAPEnroll"] = QuitEnrollment,
                ["getSavedAPs"] = (p, a, c) => Result(new GetStoredAccessPropertiesResponseDto { AccessPropertyIds = state.StoredAccessProperties.ToList() }),
                ["deleteAP"] = (p, a, c) =>
                {
                    foreach (Guid id in Guids(p, "apids"))
                    {
                        state.StoredAccessProperties.Remove(id);
                    }

                    return Ok();
                },
                ["setRuleLogic"] = SetRuleLogic,
                ["getActiveRuleLogic"] = (p, a, c) =>
                {
                    var result = new JObject { ["ruleVersionId"] = state.RuleVersionId };
                    if (p?.Value<bool?>("includeRuleLogic") == true)
                    {
                        result["ruleLogic"] = state.RuleLogic?.DeepClone();
                    }

                    return result;
                },
                ["unlockTemporaryAccess"] = UnlockTemporaryAccess,
                ["removeTemporaryAccess"] = (p, a, c) => new JObject { ["success"] = state.TemporaryAccesses.Remove((uint)Int(p, "accessId")) },
                ["startLocalUpdate"] = StartLocalUpdate,
                ["getLocalUpdateState"] = (p, a, c) => Result(GetLocalUpdateState()),
                ["getMissingChunks"] = (p, a, c) => Result(GetMissingChunks()),
                ["authorizeUpdate"] = AuthorizeUpdate,
                ["getUpdateState"] = (p, a, c) => new JObject
                {
                    ["version"] = state.SoftwareVersion,
                    ["updateState"] = (int)(GetLocalUpdateState().State),
                    ["updateSubState"] = 0,
                },
                ["enableBleUpdateService"] = (p, a, c) =>
                {
                    state.BleUpdateServiceEnabled = true;
                    return Ok();
                },
                ["disableBleUpdateService"] = (p, a, c) =>
                {
                    state.BleUpdateServiceEnabled = false;
                    return Ok();
                },
                ["enableFingerImageTransmission"] = (p, a, c) =>
                {
                    state.FingerImageTransmissionEnabled = p?.Value<bool?>("enable") ?? false;
                    state.FingerImageTransmissionValidUntil = Str(p, "validUntil");
                    return new JObject();
                },
                ["setSensorRotFlip"] = (p, a, c) =>
                {
                    state.SensorRotationAndFlip = Int(p, "imgRotFlip");
                    return new JObject();
                },
                ["fileServerRequest"] = FileServerRequest,
                [ExecApiCallMethod] = (p, a, c) => Result(DeviceWebhookCaller.Call((p?["apiCall"] ?? throw new ArgumentException("The API call is missing")).ToObject<ApiCallDTO>())),
                ["restartDevice"] = (p, a, c) =>
                {
                    // The restart a device asks for after an update ends that update.
                    state.Update = state.Update?.Authorized == true ? null : state.Update;
                    state.Restarts++;
                    c.RestartAfterAnswer();
                    return Ok();
                },
                ["resetFactoryDefault"] = (p, a, c) =>
                {
                    enrollment?.Quit();
                    enrollment = null;
                    state.Files.Clear();
                    state.ResetToFactory();
                    state.RaiseAdvertisedStateChanged();
                    c.RestartAfterAnswer();
                    return new JObject { ["success"] = true };
                },
            };
        }

        /// <summary>
        /// Answers one request (or a batch); null for a notification, which gets no answer.
        /// </summary>
        public string Handle(string requestText, ICommandContext context)
        {
            JToken request;
            try
            {
                request = JToken.Parse(requestText.TrimEnd('\0'));
            }
            catch (JsonException e)
            {
                logger.LogWarning(e, "Request is no JSON");
                return Error(null, JsonRpcErrorCode.ParseError, "Parse error").ToString(Formatting.None);
            }

            if (request is JArray batch)
            {
                var replies = new JArray(batch.OfType<JObject>().Select(item => HandleOne(item, context)).Where(reply => reply != null));
                return replies.Count > 0 ? replies.ToString(Formatting.None) : null;
            }

            return request is JObject call ? HandleOne(call, context)?.ToString(Formatting.None) : null;
        }

        private JObject HandleOne(JObject call, ICommandContext context)
        {
            JToken id = call["id"];
            string method = call.Value<string>("method");
            if (method == null || !commands.TryGetValue(method, out var command))
            {
                logger.LogInformation($"Device has no command {method}");
                return id == null ? null : Error(id, JsonRpcErrorCode.MethodNotFound, $"Method {method} not found");
            }

            try
            {
                JToken result = null;
                IssuedToken caller;
                lock (state.Gate)
                {
                    // The device is one device to every phone: what another phone's commands wrote
                    // to its file holds for this command too.
                    DeviceStateFile.Load(state);
                    string auth = call.Value<string>("auth");
                    caller = tokens.Verify(auth);
                    if (!string.IsNullOrEmpty(auth) && caller == null)
                    {
                        return id == null ? null : Error(id, JsonRpcErrorCode.Unauthorized, "The token is not valid on this device");
                    }

                    if (method != ExecApiCallMethod)
                    {
                        result = command(call["params"] as JObject, caller, context);
                        DeviceStateFile.Save(state);
                    }
                }

                if (method == ExecApiCallMethod)
                {
                    // The device's own HTTP call takes its time and touches none of the device's state.
                    result = command(call["params"] as JObject, caller, context);
                }

                if (id == null)
                {
                    return null;
                }

                if (result is JObject error && error.ContainsKey("__error"))
                {
                    return Error(id, (JsonRpcErrorCode)error.Value<int>("__error"), error.Value<string>("message"));
                }

                return new JObject { ["id"] = id, ["result"] = result ?? JValue.CreateNull() };
            }
            catch (Exception e)
            {
                logger.LogError(e, $"Command {method} failed");
                return id == null ? null : Error(id, JsonRpcErrorCode.InvalidParams, e.Message);
            }
        }

        private JToken SetDeviceInfo(JObject p, IssuedToken auth, ICommandContext context)
        {
            state.ProdDevTyp = Int(p, "prodDevTyp");
            state.ProdDevSubTyp = Int(p, "prodDevSubTyp");
            state.ProdDevLine = Int(p, "prodDevLine");
            state.ProdDevVar = Int(p, "prodDevVar");
            state.ProdDevSubVar = Int(p, "prodDevSubVar");
            state.RaiseAdvertisedStateChanged();
            return Ok();
        }

        /// <summary>
        /// Keeps the settings and joins the network when the device can see it and the password is
        /// the network's.
        /// </summary>
        private JToken SetWifi(string ssid, string password, int encStandard)
        {
            if (string.IsNullOrEmpty(ssid))
            {
                return Fail(JsonRpcErrorCode.InvalidParams, "The SSID is missing");
            }

            state.WifiSsid = ssid;
            state.WifiPassword = password;
            state.WifiEncStandard = encStandard;
            state.WifiConnected = VisibleNetwork(ssid) != null
                && (!state.Options.WifiPasswords.TryGetValue(ssid, out string expected) || expected == password || expected == OpenedPassword(password));
            return Ok();
        }

        /// <summary>
        /// The password as the app's secure onboarding sends it: sealed (AES-GCM, Base64) with the
        /// onboarding secret app and device share; null when it is not sealed so.
        /// </summary>
        private static string OpenedPassword(string password)
        {
            try
            {
                byte[] plain = AesGcmEncrypter.AesGcmDecrypt(Convert.FromBase64String(password ?? string.Empty), System.Text.Encoding.UTF8.GetBytes(SecureOnboardingSecret));
                return System.Text.Encoding.UTF8.GetString(plain);
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException || e is ArgumentException)
            {
                return null;
            }
        }

        private Network VisibleNetwork(string ssid)
            => ssid == null ? null : state.VisibleWifiNetworks.FirstOrDefault(n => string.Equals(n.Ssid, ssid, StringComparison.Ordinal));

        /// <summary>
        /// The Wi-Fi state getWifiConnectionInfo reports: not connected without settings, failed
        /// for a network out of reach, the invalid password for a network in reach that refused
        /// the password, else connected (on to the cloud once onboarded in cloud mode).
        /// </summary>
        private WifiState WifiStateOfLastSettings()
        {
            if (state.WifiSsid == null)
            {
                return WifiState.NotConnected;
            }

            if (!state.WifiConnected)
            {
                return VisibleNetwork(state.WifiSsid) == null ? WifiState.ConnectionFailed : WifiState.InvalidWifiPassword;
            }

            return state.IsOnboarded && !state.IsLocalMode ? WifiState.ConnectionToAzureSuccessfull : WifiState.ConnectionToWifiSuccessfull;
        }

        private ConnectionStateInfo WifiConnectionState()
        {
            if (state.WifiSsid == null)
            {
                return ConnectionStateInfo.state_down;
            }

            return state.WifiConnected ? ConnectionStateInfo.state_up : ConnectionStateInfo.state_failure;
        }

        private GetConnectionInfoDTO GetConnectionInfo()
        {
            Network network = VisibleNetwork(state.WifiSsid);
            return new GetConnectionInfoDTO
            {
                Wlan = new WifiConnectionInfo
                {
                    Ssid = state.WifiSsid,
                    Security = network?.Security,
                    Hostname = "fp-" + state.SerialNumber,
                    ConnectionState = WifiConnectionState(),
                    ConnectionReas = state.WifiSsid != null && !state.WifiConnected ? WifiConnectionReas.ssid_not_found : WifiConnectionReas.unknown,
                    Mac = MacAddress(0x01),
                    Ip = state.WifiConnected ? "192.168.10.42" : null,
                    Gw = state.WifiConnected ? "192.168.10.1" : null,
                    Netmask = state.WifiConnected ? "255.255.255.0" : null,
                    Dhpc = true,
                    Dns = state.WifiConnected ? "192.168.10.1" : null,
                    Rssi = int.TryParse(network?.Rssi, NumberStyles.Integer, CultureInfo.InvariantCulture, out int rssi) ? rssi : 0,
                },
                Bt = new BluetoothInfo { ConnectionState = ConnectionStateInfo.state_up, Mac = MacAddress(0x02) },
                inet = new InternetInfo { ConnectionState = state.WifiConnected ? ConnectionStateInfo.state_up : ConnectionStateInfo.state_down },
                // Each part of the device (the controller, and the fingerprint unit when combined)
                // keeps its own cloud link, up once the Wi-Fi is joined.
                Cloud = new[] { state.SerialNumber, ProvisioningId(FingerprintUnitProvisioning) }.Distinct()
                    .Select(id => new CloudInfo { Id = id, ConnectionState = state.WifiConnected ? ConnectionStateInfo.state_up : ConnectionStateInfo.state_down })
                    .ToArray(),
            };
        }

        private string MacAddress(byte kind)
        {
            byte[] hash = SHA256.HashData(System.Text.Encoding.ASCII.GetBytes(state.SerialNumber));
            return string.Join(":", new[] { (byte)0x02, kind, hash[0], hash[1], hash[2], hash[3] }.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Opens the system key the app sent: the AES key encrypted with the device's public key
        /// (PKCS#1), and with it the system key document (AES-GCM).
        /// </summary>
        private JToken SetSystemKey(JObject p, IssuedToken auth, ICommandContext context)
        {
            string encryptedKey = Str(p, "enckey");
            string systemKey = Str(p, "syskey");
            JToken document;
            try
            {
                byte[] aesKey = deviceKey.Decrypt(Convert.FromBase64String(encryptedKey ?? string.Empty), RSAEncryptionPadding.Pkcs1);
                byte[] plain = AesGcmEncrypter.AesGcmDecrypt(Convert.FromBase64String(systemKey ?? string.Empty), aesKey);
                document = JToken.Parse(System.Text.Encoding.UTF8.GetString(plain));
            }
            catch (Exception e) when (e is CryptographicException || e is FormatException || e is JsonException || e is ArgumentException)
            {
                return Fail(JsonRpcErrorCode.InvalidParams, "The system key cannot be opened with this device's key");
            }

            state.EncryptedKey = encryptedKey;
            state.SystemKey = systemKey;
            state.SystemKeyDocument = document;
            state.IsOnboarded = true;

            // Cloud onboarding ends with the system key (the app sends no finishOnboarding then):
            // the device counts as onboarded.
            state.RaiseAdvertisedStateChanged();
            return Ok();
        }

        /// <summary>
        /// The id a unit of the device is provisioned under: its serial number (the fingerprint
        /// unit of a combination has its own).
        /// </summary>
        private string ProvisioningId(int provisioningType)
            => provisioningType == FingerprintUnitProvisioning && state.Options.CombinedWithController && !string.IsNullOrEmpty(state.FingerprintUnitSerialNumber)
                ? state.FingerprintUnitSerialNumber
                : state.SerialNumber;

        private JToken FinishOnboarding(bool localMode)
        {
            state.IsOnboarded = true;
            state.IsLocalMode = localMode;
            state.RaiseAdvertisedStateChanged();
            return Ok();
        }

        private JToken SetDateTime(JObject p, IssuedToken auth, ICommandContext context)
        {
            var deviceTime = new DateTime(Int(p, "tyear"), Int(p, "tmon"), Int(p, "tday"), Int(p, "thou"), Int(p, "tmin"), Int(p, "tsec"));
            state.ClockOffset = deviceTime - DateTime.Now;
            return Ok();
        }

        /// <summary>
        /// Runs the action on its relay: the app numbers an action relay × 10 + operation
        /// (RelayOperationHelper): 0 releases the relay, 1 activates it until it is released, 2
        /// activates it for an impulse, after which it is released.
        /// </summary>
        private JToken ExecAction(JObject p, IssuedToken auth, ICommandContext context)
        {
            int actionId = Int(p, "acid");
            int relay = RelayOperationHelper.GetRelayNumber(actionId);
            RelayOperationEnum operation = RelayOperationHelper.GetRelayOperation(actionId);
            if (actionId < 0 || relay >= state.Relays.Length)
            {
                return new JObject { ["success"] = false, ["error"] = new JObject { ["code"] = "NoRelay", ["message"] = "No relay for this action" } };
            }

            if (operation == RelayOperationEnum.NoFunction)
            {
                return new JObject { ["success"] = false, ["error"] = new JObject { ["code"] = "NoFunction", ["message"] = "No operation for this action" } };
            }

            state.Relays[relay] = operation == RelayOperationEnum.Open;
            if (operation != RelayOperationEnum.Close)
            {
                state.RelayActivations[relay]++;
            }

            return new JObject { ["success"] = true };
        }

        private JToken IssueToken(JObject p, IssuedToken caller, ICommandContext context)
        {
            int tokenType = Int(p, "tokenType");
            int[] scopes = p?["issueScope"] is JArray array ? array.Select(s => EnumValue<IssueScope>(s)).ToArray() : null;
            Guid? accessId = p?["tokenAccessId"]?.Type == JTokenType.Null ? null : p?.Value<string>("tokenAccessId") is string text ? Guid.Parse(text) : (Guid?)null;
            var (value, token, error) = tokens.Issue(tokenType, scopes, accessId, caller);
            if (error != null)
            {
                return Fail(JsonRpcErrorCode.Forbidden, error);
            }

            return Result(new IssueTokenResult { Token = value, TokenId = token.Id });
        }

        private JToken UpdateTokenList(JObject p, IssuedToken caller, ICommandContext context)
        {
            if (p?["allowList"] is JArray allowList)
            {
                state.TokenAllowList = new HashSet<string>(allowList.Values<string>().Where(id => id != null), StringComparer.Ordinal);
            }

            if (p?["reevalutionList"] is JArray reevaluations)
            {
                foreach (JObject entry in reevaluations.OfType<JObject>())
                {
                    string id = entry.Value<string>("jti");
                    JToken scopes = entry["scope"];
                    if (id != null && scopes is JArray list && state.Tokens.TryGetValue(id, out IssuedToken token))
                    {
                        token.Scopes = list.Select(s => EnumValue<IssueScope>(s)).Distinct().ToList();
                    }
                }
            }

            return Ok();
        }

        private JToken StartEnrollment(JObject p, IssuedToken caller, ICommandContext context)
        {
            if (enrollment != null && !enrollment.IsFinished)
            {
                return new JObject { ["success"] = false, ["error"] = new JObject { ["code"] = "Busy", ["message"] = "An enrollment is running" } };
            }

            Guid accessPropertyId = Guid.Parse(Str(p, "apid"));
            int sessionId = p?.Value<int?>("sessid") ?? nextSessionId++;
            bool notifications = p?.Value<bool?>("apnot") ?? false;
            enrollment = new EnrollmentRun(state, accessPropertyId, sessionId, notifications, context.SendEnrollmentNotification);
            enrollment.Start();
            return Result(new EnrollmentResponse { IsSuccessful = true, Result = new EnrollmentResult { AccessPropertyId = accessPropertyId, SessionId = sessionId } });
        }

        private EnrollmentRun FindEnrollment(JObject p)
        {
            Guid accessPropertyId = Guid.Parse(Str(p, "apid"));
            int sessionId = Int(p, "sessid");
            return enrollment != null && enrollment.AccessPropertyId == accessPropertyId && (sessionId < 0 || enrollment.SessionId == sessionId) ? enrollment : null;
        }

        private JToken GetEnrollmentState(JObject p, IssuedToken caller, ICommandContext context)
        {
            EnrollmentRun run = FindEnrollment(p);
            return run == null ? Fail(JsonRpcErrorCode.InvalidParams, "No such enrollment") : Result(run.GetState());
        }

        private JToken ConfirmEnrollment(JObject p, IssuedToken caller, ICommandContext context)
        {
            EnrollmentRun run = FindEnrollment(p);
            if (run == null || !run.Confirm())
            {
                return Fail(JsonRpcErrorCode.InvalidRequest, "The enrollment has no template to confirm");
            }

            return Ok();
        }

        private JToken QuitEnrollment(JObject p, IssuedToken caller, ICommandContext context)
        {
            EnrollmentRun run = FindEnrollment(p);
            if (run == null)
            {
                return Fail(JsonRpcErrorCode.InvalidParams, "No such enrollment");
            }

            run.Quit();
            return Result(new QuitAccessPropertyEnrollmentResponseDto { AccessPropertyId = run.AccessPropertyId, SessionId = run.SessionId });
        }

        /// <summary>
        /// Takes the new rule logic unless the app expects another version than the active one.
        /// </summary>
        private JToken SetRuleLogic(JObject p, IssuedToken caller, ICommandContext context)
        {
            string expected = Str(p, "lastRuleVersionId");
            if (expected != null && !string.Equals(expected, state.RuleVersionId, StringComparison.Ordinal))
            {
                return Fail(JsonRpcErrorCode.InvalidRequest, $"The active rule version is {state.RuleVersionId}, not {expected}");
            }

            state.RuleLogic = p?["ruleLogic"]?.DeepClone();
            state.RuleVersionId = Str(p, "ruleVersionId");
            return Ok();
        }

        private JToken UnlockTemporaryAccess(JObject p, IssuedToken caller, ICommandContext context)
        {
            uint accessId = state.TemporaryAccesses.Count == 0 ? 1 : state.TemporaryAccesses.Keys.Max() + 1;
            state.TemporaryAccesses[accessId] = (JObject)p.DeepClone();
            return new JObject
            {
                ["success"] = true,
                ["result"] = new JObject { ["accessId"] = accessId, ["unlockUntil"] = Str(p, "unlockUntil") },
            };
        }

        private JToken StartLocalUpdate(JObject p, IssuedToken caller, ICommandContext context)
        {
            string header = Str(p, "header");
            byte[] headerBytes = header == null ? Array.Empty<byte>() : Convert.FromBase64String(header);
            int chunkSize = Math.Clamp(Int(p, "maxChunkSize"), 1, 4096);

            // The image length is the last four bytes of the header (big-endian) when it names one,
            // else the device takes what the header says it is in size.
            int imageLength = headerBytes.Length >= 4
                ? (int)System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(headerBytes.AsSpan(headerBytes.Length - 4))
                : 0;
            // A complete image of another unit waits for its authorization while this one comes in.
            if (state.Update?.Position != null && state.Update.IsComplete && !state.Update.Authorized)
            {
                state.WaitingUpdates.Add(state.Update);
            }

            state.Update = new LocalUpdate
            {
                Header = header,
                Version = Version.TryParse(Str(p, "upvers"), out Version version) ? version : null,
                ChunkSize = chunkSize,
                FromFilePos = headerBytes.Length,
                ToFilePos = headerBytes.Length + Math.Max(0, imageLength),
            };
            return Result(new StartLocalUpdateResult { ChunkSize = state.Update.ChunkSize, FromFilePos = state.Update.FromFilePos, ToFilePos = state.Update.ToFilePos });
        }

        private GetLocalModeUpdateStateResult GetLocalUpdateState()
        {
            LocalUpdate update = state.Update;
            if (update == null)
            {
                return new GetLocalModeUpdateStateResult { State = UpdateState.Error };
            }

            UpdateState updateState = update.Authorized ? UpdateState.AskRestart
                : update.IsComplete ? UpdateState.WaitingAuthorize
                : update.Chunks.Count > 0 ? UpdateState.TransferringNoProgress
                : UpdateState.Transferring;
            return new GetLocalModeUpdateStateResult
            {
                ChunkSize = update.ChunkSize,
                FromFilePos = update.FromFilePos,
                ToFilePos = update.ToFilePos,
                State = updateState,
                UpdateVersion = update.Version,
                Signature = update.Header,
            };
        }

        /// <summary>
        /// One bit a chunk, most significant bit first, set where the chunk is missing.
        /// </summary>
        private GetMissingChunksResult GetMissingChunks()
        {
            LocalUpdate update = state.Update;
            int count = update?.ChunkCount ?? 0;
            var bits = new byte[(count + 7) / 8];
            for (int chunk = 0; chunk < count; chunk++)
            {
                if (!update.Chunks.ContainsKey(chunk))
                {
                    bits[chunk / 8] |= (byte)(0x80 >> (chunk % 8));
                }
            }

            return new GetMissingChunksResult { MissingChunks = Convert.ToBase64String(bits) };
        }

        /// <summary>
        /// Takes a chunk of the update image: its number (big-endian) and its bytes, on the update
        /// channel of the unit at the position, for which the image is then.
        /// </summary>
        public void ReceiveUpdateChunk(int position, byte[] data)
        {
            lock (state.Gate)
            {
                DeviceStateFile.Load(state);
                LocalUpdate update = state.Update;
                if (update == null || data.Length < 2)
                {
                    return;
                }

                if (update.Position == null)
                {
                    update.Position = position;
                    state.WaitingUpdates.RemoveAll(u => u.Position == position);
                }

                int chunk = System.Buffers.Binary.BinaryPrimitives.ReadUInt16BigEndian(data);
                if (update.Position == position && chunk < update.ChunkCount)
                {
                    update.Chunks[chunk] = data.AsSpan(2).ToArray();
                }

                DeviceStateFile.Save(state);
            }
        }

        private JToken AuthorizeUpdate(JObject p, IssuedToken caller, ICommandContext context)
        {
            LocalUpdate update = state.Update;
            if (update == null || !update.IsComplete)
            {
                return Fail(JsonRpcErrorCode.InvalidRequest, "No complete update to authorize");
            }

            if (Version.TryParse(Str(p, "upvers"), out Version version) && update.Version != null && version != update.Version)
            {
                return Fail(JsonRpcErrorCode.InvalidParams, $"The update is version {update.Version}, not {version}");
            }

            // The device installs the authorized image on its unit, which restarts into it once the
            // answer is out: the fingerprint unit behind the controller, whose link stays up (the
            // device then asks to be restarted, so that the controller runs with it), or the
            // controller, which drops the link. An image of another unit waiting for its
            // authorization comes next.
            if (update.Position == FirmwareUpdateService.FingerprintUnitPosition)
            {
                state.FingerprintUnitSoftwareVersion = update.Version?.ToString() ?? state.FingerprintUnitSoftwareVersion;
                update.Authorized = true;
            }
            else
            {
                state.SoftwareVersion = update.Version?.ToString() ?? state.SoftwareVersion;
                state.Restarts++;
                state.RaiseAdvertisedStateChanged();
                context.RestartAfterAnswer();
            }

            state.Update = state.WaitingUpdates.LastOrDefault() ?? (update.Authorized ? update : null);
            state.WaitingUpdates.Remove(state.Update);
            return Ok();
        }

        /// <summary>
        /// The device's small file store: GET reads, PUT and POST write, DELETE removes.
        /// </summary>
        private JToken FileServerRequest(JObject p, IssuedToken caller, ICommandContext context)
        {
            string method = (Str(p, "method") ?? "GET").ToUpperInvariant();
            string uri = Str(p, "uri") ?? string.Empty;
            byte[] content = p?["content"]?.Type == JTokenType.String ? Convert.FromBase64String((string)p["content"]) : null;
            switch (method)
            {
                case "GET":
                    return state.Files.TryGetValue(uri, out byte[] stored)
                        ? new JObject { ["statusCode"] = 200, ["content"] = Convert.ToBase64String(stored) }
                        : new JObject { ["statusCode"] = 404 };
                case "PUT":
                case "POST":
                    bool existed = state.Files.ContainsKey(uri);
                    state.Files[uri] = content ?? Array.Empty<byte>();
                    return new JObject { ["statusCode"] = existed ? 200 : 201 };
                case "DELETE":
                    return new JObject { ["statusCode"] = state.Files.Remove(uri) ? 204 : 404 };
                default:
                    return new JObject { ["statusCode"] = 405 };
            }
        }

        private static JToken Ok() => new JObject();

        private static JToken Result(object result) => JToken.FromObject(result);

        private static JObject Fail(JsonRpcErrorCode code, string message) => new JObject { ["__error"] = (int)code, ["message"] = message };

        private static JObject Error(JToken id, JsonRpcErrorCode code, string message)
            => new JObject { ["id"] = id ?? JValue.CreateNull(), ["error"] = new JObject { ["code"] = (int)code, ["message"] = message } };

        private static string Str(JObject p, string name) => p?[name]?.Type == JTokenType.Null ? null : p?.Value<string>(name);

        private static int Int(JObject p, string name)
        {
            JToken token = p?[name];
            if (token == null || token.Type == JTokenType.Null)
            {
                return 0;
            }

            return token.Type == JTokenType.Integer ? token.Value<int>() : int.Parse((string)token, CultureInfo.InvariantCulture);
        }

        private static int EnumValue<TEnum>(JToken token)
            where TEnum : struct, Enum
            => token.Type == JTokenType.Integer ? token.Value<int>() : Convert.ToInt32(Enum.Parse<TEnum>((string)token), CultureInfo.InvariantCulture);

        private static IEnumerable<Guid> Guids(JObject p, string name)
            => p?[name] is JArray array ? array.Values<string>().Select(Guid.Parse) : Enumerable.Empty<Guid>();
    }
}
