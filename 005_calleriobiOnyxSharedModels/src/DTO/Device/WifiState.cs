
namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    [TypewriterEnabled]
    public enum WifiState
    {
        /// <summary>
        /// The values from 40 to 50 rise as the connection reaches further, from WiFi to the
        /// internet to Azure.
        /// </summary>
        Unknown = 0,
        NotConnected = 10,
        TryingToConnect = 20,
        ConnectionFailed = 30,

        /// <summary>
        /// This value is 35 so that it ranks between a failed connection and a WiFi connection.
        /// </summary>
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
        AddressFailed = 81,
        Authenticate = 82,
        CertificateRecievedSuccessfully = 83,
        CloudInUse = 84,
        CommandError = 85,
        ConnectFailed = 86,
        Connected = 87,
        ConnectionError = 88,
        Finished = 89,
        GotBioCertificate = 90,
        InAccess = 91,
        InProgress = 92,
        LookingForAccessPoints = 93,
        NetworkNotFound = 94,
        NoFunctionalInternet = 95,
        None = 96,
        RequestingBioCertificate = 97,
        RetryCountExceeded = 98,
        TimedOut = 99,
        WifiConnectFailed = 100,
        WifiConnectPasswordNotCorrect = 101,
        WifiConnectSuccess = 102,
        WifiConnecting = 103,
        Unkown = Unknown,
    }
}
