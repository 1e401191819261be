namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;

/// <summary>
/// Onboarding mode sent to the device under "onmode" and kept by the app as its current mode.
/// Several names share one value, so they parse to the same mode and ToString may return either
/// name.
/// </summary>
public enum OnboardingMode
{
    /// <summary>
    /// No mode chosen yet; the app state starts here.
    /// </summary>
    NotSet = 0,
    NotSpecified = NotSet,
    NormalOperation = NotSet,

    /// <summary>
    /// Cloud ("Bionyx") mode; the app's normal operation, in which the cloud clients are used.
    /// </summary>
    BionyxMode = 1,
    Normal = BionyxMode,
    Default = BionyxMode,
    SetupStart = BionyxMode,
    ExpertMode = BionyxMode,
    OnBoarding = BionyxMode,
    Mode7A = BionyxMode,
    Setup = BionyxMode,
    InverseCombiOnboarding = BionyxMode,
    WaitingForCommand = BionyxMode,
    WaitingForwardFactoryReset = BionyxMode,
    UserPlusStartedNoBackupKey = BionyxMode,

    /// <summary>
    /// Local mode: the app talks to the device over its local link, without the cloud.
    /// </summary>
    LocalNetworkMode = 2,
    LocalMode = LocalNetworkMode,
    Localmode = LocalNetworkMode,
    Local = LocalNetworkMode,
    LocalModeOOBX = LocalNetworkMode,
    Comfort = LocalNetworkMode,
    ComfortMode = LocalNetworkMode,
    Bionyx20 = LocalNetworkMode,
    Mobile = LocalNetworkMode,
    BasicOnboarding = LocalNetworkMode,
    FullOnboarding = LocalNetworkMode,
    FinalizingOnboarding = LocalNetworkMode,
    DirectFunctionFinished = LocalNetworkMode,
    ValidFactoryProduced = LocalNetworkMode,
    Reconnect = LocalNetworkMode,
    RecoveryCode = LocalNetworkMode,
    ChangeToPlusFailed = LocalNetworkMode,

    CompleteOnboarding = 15,
    RelaySetup = 19,
    Validation = 20,
    OnboardingGranted = 28,
    OnboardingDenied = 29,
    AppMayNotCommunicateWithDevice = 30,
}
