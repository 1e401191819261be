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

    /// <summary>
    /// Cloud ("Bionyx") mode; the app's normal operation, in which the cloud clients are used.
    /// </summary>
    BionyxMode = 1,
    NormalOperation = BionyxMode,
    Normal = BionyxMode,
    Default = BionyxMode,
    SetupStart = BionyxMode,

    /// <summary>
    /// Local mode: the app talks to the device over its local link, without the cloud.
    /// </summary>
    LocalNetworkMode = 2,
    LocalMode = LocalNetworkMode,
    Localmode = LocalNetworkMode,
    Local = LocalNetworkMode,
    LocalModeOOBX = LocalNetworkMode,

    Comfort = 3,
    ComfortMode = Comfort,

    ExpertMode = 4,
    Bionyx20 = 5,
    Mode7A = 6,
    Mobile = 7,

    Setup = 11,
    BasicOnboarding = 12,
    FullOnboarding = 13,
    OnBoarding = 14,
    CompleteOnboarding = 15,
    FinalizingOnboarding = 16,
    InverseCombiOnboarding = 17,
    DirectFunctionFinished = 18,
    RelaySetup = 19,
    Validation = 20,
    ValidFactoryProduced = 21,
    WaitingForCommand = 22,
    WaitingForwardFactoryReset = 23,
    Reconnect = 24,
    RecoveryCode = 25,
    UserPlusStartedNoBackupKey = 26,
    ChangeToPlusFailed = 27,
    OnboardingGranted = 28,
    OnboardingDenied = 29,
    AppMayNotCommunicateWithDevice = 30,
}
