
/*
 * Wi-Fi connection steps run from NotConnected 10 to ConnectionToAzureSuccessfull 50, then
 * certificate request steps from 60 to 80. Failure states sit among them (30, 35, 70), so ordering
 * by value does not separate success from failure.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    [TypewriterEnabled]
    public enum WifiState
    {
        Unknown = 0,
        NotConnected = 10,
        TryingToConnect = 20,
        ConnectionFailed = 30,

        InvalidWifiPassword = 35,

        ConnectionToWifiSuccessfull = 40,
        ConnectionToInternetSuccessfull = 45,
        ConnectionToAzureSuccessfull = 50,

        /// <summary>
        /// client is sending a request in order to generate a certificate
        /// </summary>
        CertificateRequetsRunning = 60,

        /// <summary>
        /// failed to generate a certificate
        /// </summary>
        CertificateRequestFailed = 70,

        /// <summary>
        /// done with generating a certificate
        /// </summary>
        CertificateRequestDone = 80,
        /// <summary>
        /// From here on, aliases map other names onto the values above. For example,
        /// NetworkNotFound equals InvalidWifiPassword (35) and NoFunctionalInternet equals
        /// ConnectionToWifiSuccessfull (40), so a check on one also matches the other.
        /// </summary>
        AddressFailed = ConnectionToWifiSuccessfull,
        Authenticate = ConnectionToInternetSuccessfull,
        CertificateRecievedSuccessfully = CertificateRequestDone,
        CloudInUse = ConnectionToInternetSuccessfull,
        CommandError = ConnectionFailed,
        ConnectFailed = ConnectionFailed,
        Connected = ConnectionToAzureSuccessfull,
        ConnectionError = ConnectionFailed,
        Finished = ConnectionToAzureSuccessfull,
        GotBioCertificate = CertificateRequestDone,
        InAccess = ConnectionToAzureSuccessfull,
        InProgress = TryingToConnect,
        LookingForAccessPoints = NotConnected,
        NetworkNotFound = InvalidWifiPassword,
        NoFunctionalInternet = ConnectionToWifiSuccessfull,
        /// <summary>
        /// None and Unkown both equal Unknown (0), the default.
        /// </summary>
        None = Unknown,
        RequestingBioCertificate = CertificateRequetsRunning,
        RetryCountExceeded = CertificateRequestFailed,
        TimedOut = TryingToConnect,
        WifiConnectFailed = ConnectionFailed,
        WifiConnectPasswordNotCorrect = InvalidWifiPassword,
        WifiConnectSuccess = ConnectionToWifiSuccessfull,
        WifiConnecting = TryingToConnect,
        Unkown = Unknown,
    }
}
