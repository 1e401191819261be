namespace callerio.biOnyx.Shared.Models
{
    public static class Constants
    {
        /// <summary>
        /// Each firmware cloud API version from 1 onwards counts as supporting relay on-time.
        /// </summary>
        public const int RelayOnTimeFirmwareCloudApiVersion = 1;

        /// <summary>
        /// The application API version from which onwards the device understands a getTaq command and delivers temporary access qr codes.
        /// This is mainly an indicator for the app showing a hint that the user should install an app update for new GUI elements to appear.
        /// </summary>
        public const int TemporaryAccessFirmwareAppApiVersion = 3;



        /// <summary>
        /// The FW supports an encrypted channel for certain device commands like e.g. Reset.
        /// </summary>
        public const int EncryptingFirmwareAppApiVersion = 3;

        /// <summary>
        /// The FW supports a getStatus command that can be used to query the device status.
        /// Independent from "lockstatusReport" command.
        /// </summary>
        public const int GetStatusFirmwareAppApiVersion = 4;
    }
}
