// Stands in for the fingerprint device's memory: what it was made with and everything the app sets
// on it (Wi-Fi, system key, onboarding mode, tokens, access properties, rules, relays, update
// chunks), reported back from here and kept in the device's state file (DeviceStateFile).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetAvailableWifiNetworks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FingerprintDevice
{
    /// <summary>
    /// The device's state. Readers and writers lock <see cref="Gate"/>.
    /// </summary>
    public class DeviceState
    {
        public DeviceState(FingerprintDeviceOptions options)
        {
            Options = options ?? throw new ArgumentNullException(nameof(options));
            SerialNumber = options.SerialNumber;
            FingerprintUnitSerialNumber = options.FingerprintUnitSerialNumber;
            SoftwareVersion = options.SoftwareVersion;
            FingerprintUnitSoftwareVersion = options.SoftwareVersion;
            HardwareVersion = options.HardwareVersion;
            ProdDevTyp = options.ProdDevTyp;
            ProdDevSubTyp = options.ProdDevSubTyp;
            ProdDevLine = options.ProdDevLine;
            ProdDevVar = options.ProdDevVar;
            ProdDevSubVar = options.ProdDevSubVar;
            Relays = new bool[Math.Max(0, options.NumberOfRelays)];
            RelayActivations = new int[Relays.Length];
        }

        /// <summary>
        /// Raised when something the device advertises changed (its mode or onboarding).
        /// </summary>
        public event EventHandler AdvertisedStateChanged;

        [JsonIgnore]
        public object Gate { get; } = new object();

        [JsonIgnore]
        public FingerprintDeviceOptions Options { get; }

        /// <summary>
        /// The secret the device signs its tokens with.
        /// </summary>
        public byte[] TokenSecret { get; set; } = RandomNumberGenerator.GetBytes(32);

        public string SerialNumber { get; set; }

        /// <summary>
        /// The serial number of the fingerprint unit of the combination (see
        /// FingerprintDeviceOptions.FingerprintUnitSerialNumber).
        /// </summary>
        public string FingerprintUnitSerialNumber { get; set; }

        /// <summary>
        /// Serial numbers set by their type (the device's own, type 0, is <see cref="SerialNumber"/> until set).
        /// </summary>
        public Dictionary<int, string> SerialNumbers { get; } = new Dictionary<int, string>();

        public string SoftwareVersion { get; set; }

        /// <summary>
        /// The firmware version the fingerprint unit of the combination runs.
        /// </summary>
        public string FingerprintUnitSoftwareVersion { get; set; }

        public string HardwareVersion { get; set; }

        public int ProdDevTyp { get; set; }

        public int ProdDevSubTyp { get; set; }

        public int ProdDevLine { get; set; }

        public int ProdDevVar { get; set; }

        public int ProdDevSubVar { get; set; }

        public JObject ProductionConfig { get; set; }

        public int ProductionState { get; set; }

        [JsonIgnore]
        public IList<Network> VisibleWifiNetworks => Options.VisibleWifiNetworks;

        public string WifiSsid { get; set; }

        public string WifiPassword { get; set; }

        public int WifiEncStandard { get; set; }

        /// <summary>
        /// Whether the device joined the network last set (it joins networks it can see, with their
        /// password).
        /// </summary>
        public bool WifiConnected { get; set; }

        public string SystemKey { get; set; }

        public string EncryptedKey { get; set; }

        /// <summary>
        /// The system key as the device opened it from what the app sent.
        /// </summary>
        public JToken SystemKeyDocument { get; set; }

        public OnboardingMode OnboardingMode { get; set; } = OnboardingMode.NotSet;

        /// <summary>
        /// Set by finishOnboarding or setSystemKey (cloud mode) or finishLocalmodeOnboarding (local mode).
        /// </summary>
        public bool IsOnboarded { get; set; }

        public bool IsLocalMode { get; set; }

        public string OwningChallenge { get; set; }

        public string TimeZone { get; set; }

        /// <summary>
        /// How far the device's clock is from this machine's, as last set by the app.
        /// </summary>
        public TimeSpan ClockOffset { get; set; }

        /// <summary>
        /// The brightness of the lights (percent) the app set for each signaling state.
        /// </summary>
        public Dictionary<int, uint> Signalization { get; } = new Dictionary<int, uint>();

        public bool BleUpdateServiceEnabled { get; set; }

        public bool FingerImageTransmissionEnabled { get; set; }

        public string FingerImageTransmissionValidUntil { get; set; }

        public int SensorRotationAndFlip { get; set; }

        /// <summary>
        /// The tokens the device issued, by their id (jti).
        /// </summary>
        public Dictionary<string, IssuedToken> Tokens { get; } = new Dictionary<string, IssuedToken>();

        /// <summary>
        /// The token ids the app allows (null until the app sets a list).
        /// </summary>
        public HashSet<string> TokenAllowList { get; set; }

        /// <summary>
        /// Tokens given up for another (the used recovery or invitation token's id to the id of the
        /// access token issued for it).
        /// </summary>
        public Dictionary<string, string> ReplaceTokenList { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The access properties (enrolled fingers) stored on the device.
        /// </summary>
        public List<Guid> StoredAccessProperties { get; } = new List<Guid>();

        public string RuleVersionId { get; set; }

        public JToken RuleLogic { get; set; }

        /// <summary>
        /// The shared document as the app last set it (its keys merged).
        /// </summary>
        public JObject SharedDocument { get; } = new JObject();

        public string SharedDocumentChecksum { get; set; }

        /// <summary>
        /// The device's file store (fileServerRequest), by URI.
        /// </summary>
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>(StringComparer.Ordinal);

        public bool[] Relays { get; }

        public int[] RelayActivations { get; }

        public Dictionary<uint, JObject> TemporaryAccesses { get; } = new Dictionary<uint, JObject>();

        public LocalUpdate Update { get; set; }

        /// <summary>
        /// Complete images of other units, waiting for their authorization while the app sends another.
        /// </summary>
        public List<LocalUpdate> WaitingUpdates { get; } = new List<LocalUpdate>();

        public int Restarts { get; set; }

        public int FactoryResets { get; set; }

        /// <summary>
        /// The device's own DateTime (this machine's clock with the offset the app set).
        /// </summary>
        [JsonIgnore]
        public DateTime Now => DateTime.Now + ClockOffset;

        internal void RaiseAdvertisedStateChanged() => AdvertisedStateChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Forgets everything the app set, as a factory reset does.
        /// </summary>
        internal void ResetToFactory()
        {
            WifiSsid = null;
            WifiPassword = null;
            WifiEncStandard = 0;
            WifiConnected = false;
            SystemKey = null;
            EncryptedKey = null;
            SystemKeyDocument = null;
            OnboardingMode = OnboardingMode.NotSet;
            IsOnboarded = false;
            IsLocalMode = false;
            OwningChallenge = null;
            TimeZone = null;
            ClockOffset = TimeSpan.Zero;
            Signalization.Clear();
            Tokens.Clear();
            TokenAllowList = null;
            ReplaceTokenList.Clear();
            StoredAccessProperties.Clear();
            RuleVersionId = null;
            RuleLogic = null;
            SharedDocument.RemoveAll();
            SharedDocumentChecksum = null;
            Array.Clear(Relays);
            TemporaryAccesses.Clear();
            Update = null;
            WaitingUpdates.Clear();
            FactoryResets++;
        }
    }

    /// <summary>
    /// A token the device issued.
    /// </summary>
    public class IssuedToken
    {
        public string Id { get; set; }

        public int TokenType { get; set; }

        public List<int> Scopes { get; set; } = new List<int>();

        public Guid? AccessId { get; set; }

        public long IssuedAt { get; set; }

        /// <summary>
        /// A recovery or invitation token is used up once exchanged for an access token.
        /// </summary>
        public bool IsUsed { get; set; }
    }

    /// <summary>
    /// A firmware update the app transfers in chunks.
    /// </summary>
    public class LocalUpdate
    {
        public string Header { get; set; }

        /// <summary>
        /// The position of the unit the image is for (0 the controller), from the update channel its
        /// chunks come in on; null before the first chunk.
        /// </summary>
        public int? Position { get; set; }

        public Version Version { get; set; }

        public int ChunkSize { get; set; }

        public int FromFilePos { get; set; }

        public int ToFilePos { get; set; }

        /// <summary>
        /// The chunks received, by their number.
        /// </summary>
        public Dictionary<int, byte[]> Chunks { get; } = new Dictionary<int, byte[]>();

        public bool Authorized { get; set; }

        public int ChunkCount => ChunkSize <= 0 ? 0 : (ToFilePos - FromFilePos + ChunkSize - 1) / ChunkSize;

        public bool IsComplete => ChunkCount > 0 && Enumerable.Range(0, ChunkCount).All(Chunks.ContainsKey);
    }
}
