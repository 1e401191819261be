namespace callerio.biOnyx.Device.DeviceCommunication {
    /// <summary>
    /// Values are 16-bit channel identifiers on the link; the hex form is the wire value and
    /// trailing comments give the decimal equivalent.
    /// </summary>
    public enum LogicChannelType : ushort {
        /// <summary>
        /// None; used as null-object type.
        /// </summary>
        None                         = 0x0000,

        EnrollmentNotifications      = 0x0028, // 40
        FingerEnrollmentNotification = EnrollmentNotifications,

        JsonRpcToSlaveServer         = 0x1001, // 4097
        /// <summary>
        /// Shares the value 4097 with JsonRpcToSlaveServer, so both names parse to the same channel
        /// and ToString may return either name.
        /// </summary>
        JsonRpcAppToDevice           = 4097,   // 0x1001,

        JsonRpcToMasterServer        = 0x1002, // 4098
        JsonRpcFromDiagnosticsPC     = 0x1008, // 4104

        // Secure endpoints
        JsonRpcToSlaveServerSecure   = 0x100E,  // 4110

        /// <summary>
        /// Written in decimal; equals 0x1FFF.
        /// </summary>
        JsonRpcUndecoratedTest       = 8191,

        /// <summary>
        /// The high nibble groups channels: 0x1xxx JSON-RPC, 0x2xxx shared documents, 0x3xxx
        /// transfers, 0x5xxx management, 0x6xxx update splitter.
        /// </summary>
        SharedDocSyncRequest         = 0x2001,
        SharedDocDeviceTwin          = 0x2004,

        TransferFirmwareBin          = 0x3001,
        TransferLogData              = 0x3002,
        TransferTelemetrieData       = 0x3003,
        TransferErrorData            = 0x3004,
        
        // used for sending BIOMETRIC_TEMPLATES and other binary data
        TransferBiometricData        = 0x3005,
        
        // used for sending IO Events
        TransferInputEvent           = 0x3006,
        
        DebugLog                     = 0x3007,
        
        DiagnosticInterface          = 0x3008,
        Diagnostics                  = DiagnosticInterface,
        
        AccessLog                    = 0x3009,
        
        
        TransferFingerImages         = 0x300D, // 12301
        
        VirtualDeviceChannelLocalmodeAppFp = 0x4007, // 16391
        VirtualBleFingerprint        = VirtualDeviceChannelLocalmodeAppFp,

        // Management V1
        JsonRpcUpdateV1    = 0x5200,
        RawUpdateV1        = 0x5201,

        /// <summary>
        /// Encrypted JSON-RPC to the controller's outer (backup) firmware, which takes a firmware
        /// update for a device behind it while the update image goes on that device's update
        /// channel (<see cref="UpdateLc2"/> to <see cref="UpdateLc4"/>).
        /// </summary>
        OuterBackUpFirmware = 0x5202,

        UpdateDeviceSplitterChannel0 = 0x6000,
        UpdateDeviceSplitterChannel1 = 0x6001,
        UpdateDeviceSplitterChannel2 = 0x6002,

        /// <summary>
        /// The update splitter channels by the position of the device they lead to (0, 1, 2).
        /// </summary>
        UpdateLc2                    = UpdateDeviceSplitterChannel0,
        UpdateLc3                    = UpdateDeviceSplitterChannel1,
        UpdateLc4                    = UpdateDeviceSplitterChannel2,
    }
}
