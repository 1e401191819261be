/*
 * Builds a DeviceConnection from a version 1 BLE advertisement. The manufacturer data carries the
 * device serial and, optionally, an API version, while its company ID field is reused as a set of
 * flag bits. Those flags, together with the product line that the serial belongs to, pick the
 * onboarding type. ParseScanResult then looks up the certificate chain for the device type,
 * creates the connection, attaches a placeholder secondary device for combi types and adds legacy
 * production type information. Whenever a step fails, or anything throws, it logs the reason and
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Microsoft.Extensions.Logging;
using callerio.biOnyx.Shared.Models.Encryption;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using Newtonsoft.Json.Linq;
using Shiny;
using Shiny.BluetoothLE;
using Shiny.BluetoothLE.Managed;
using extra = callerio.biOnyx.Shared.Models.Device;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan
{
    public class BleAdvertisementV1Parser : BaseBleAdvertisementParser
    {
        private const string Tag = "BleAdvertisementV1Parser";
        private readonly ILogger logger;

        public BleAdvertisementV1Parser(ILoggerFactory loggerFactory, IEncryptionKeyProvider encryptionKeyFactory, IRuntimePlatform runtimePlatform) : base(loggerFactory, encryptionKeyFactory, runtimePlatform)
        {
            this.logger = loggerFactory.CreateLogger(Tag);
        }

        public override IDeviceConnection ParseScanResult(ManagedScanResult sc, DeviceCertVerificationChainsDto caCertifcates, BleServiceType bleServiceType, Dictionary<string, IEnumerable<string>> associatedDevices)
        {
            try
            {
                // A None type on the returned info covers a missing payload, an unknown serial and
                // every flag combination that the rules below do not match.
                OnboardingDeviceInfo info = GetOnboardingDeviceInfoFromV1ManufacturerData(sc.ManufacturerData);
                callerio.biOnyx.Shared.Device.DeviceSerialnumber deviceSerialnumber = callerio.biOnyx.Shared.Device.DeviceSerialnumber.Create(info.Serial, false);
                if (info.Type == OnboardingDeviceType.None || deviceSerialnumber == null)
                {
                    this.logger.LogError("BleAdvertisementV1Parser.ParseScanResult: Serial:" + info.Serial + " is unknown to bionyx.");
                    return null;
                }

                // Without a validation chain for this device type, the device's certificate could
                // not be checked, so the device is skipped.
                if (!caCertifcates.GetSpecificChain(deviceSerialnumber.DeviceType, out var caCertData))
                {
                    this.logger.LogError($"{Tag}.ParseScanResult: Serial:{info.Serial} DeviceType:{deviceSerialnumber.DeviceType} has no device validation key chain.");
                    return null;
                }

                // IsConnectable is nullable in the scan result, so a missing value counts as not
                // connectable; the Ethernet flag decides between Ethernet and ad-hoc Wi-Fi
                // onboarding.
                DeviceConnection deviceConnection = new DeviceConnection(sc.Peripheral, this.RuntimePlatform, this.EncryptionKeyFactory, this.LoggerFactory, caCertData, info.Serial, null)
                {
                    Name = sc.LocalName,
                    SerialNumber = info.Serial,
                    IsConnectable = sc.IsConnectable.GetValueOrDefault(),
                    ConnectionType = ((info.EthernetOnboardingCapable) ? ConnectionType.Ethernet : ConnectionType.AdHocWifi),
                    IsSimulated = false,
                    OnboardingType = info.Type,
                    ApiVersion = info.ApiVersion,
                    IsInverseCombiOnboarding = false,
                    DeviceType = info.Type.ToDeviceType()
                };

                // Combi types get a secondary device that carries only its type: DLineCombidUL
                // adds a FingerprintController, XLineController a Core, XLineCombidFingerprint a
                // GateController. Any other type gets no secondary.
                switch (deviceConnection.OnboardingType)
                {
                    case OnboardingDeviceType.DLineCombidUL:
                        deviceConnection.SecondaryDevice = new DeviceOverviewShortDTO()
                        {
                            DeviceType = DeviceTypeEnum.FingerprintController
                        };
                        break;

                    case OnboardingDeviceType.XLineController:
                        deviceConnection.SecondaryDevice = new DeviceOverviewShortDTO()
                        {
                            DeviceType = DeviceTypeEnum.Core
                        };
                        break;

                    case OnboardingDeviceType.XLineCombidFingerprint:
                        deviceConnection.SecondaryDevice = new DeviceOverviewShortDTO
                        {
                            DeviceType = DeviceTypeEnum.GateController
                        };
                        break;
                }

                // A null result rejects the whole device, which is logged as critical rather than
                // as an ordinary error.
                deviceConnection.ProductionDeviceTypeInfo = AddOnboardingDeviceTypeInfoDto.CreateLegacyOnboardingInfos(deviceConnection.OnboardingType, info.EthernetOnboardingCapable, info.Serial);
                if (deviceConnection.ProductionDeviceTypeInfo == null)
                {
                    this.logger.LogCritical("BleAdvertisementV1Parser.ParseScanResult: AddOnboardingDeviceTypeInfoDto.CreateLegacyOnboardingInfos returns null.");
                    return null;
                }

                return deviceConnection;
            }
            catch (Exception ex)
            {
                // Any exception thrown while parsing or building the connection ends here, so the
                // caller only ever sees null, not the exception.
                this.logger.LogCritical(ex, "BleAdvertisementV1Parser.ParseScanResult: throws.");
                return null;
            }
        }

        /// <summary>
        /// Get the OnboardingDeviceInfo details from advertising data
        /// </summary>
        /// <returns>Onboarding Device Info</returns>
        /// <param name="manufacturerData">Manufacturer data struct</param>
        private OnboardingDeviceInfo GetOnboardingDeviceInfoFromV1ManufacturerData(ManufacturerData manufacturerData)
        {
            // A payload is either 16 bytes of ASCII serial, or those 16 bytes followed by a 2-byte
            // API version, 18 bytes in all.
            const int manufacturerSerialNumberLength = 16;
            const int manufacturerSerialNumberWithApiVersionLength = 18;

            int apiVersion = 0;

            // Without manufacturer data the device is reported as type None with an empty serial
            // and API version 0.
            if (manufacturerData == null)
            {
                return new OnboardingDeviceInfo(OnboardingDeviceType.None, string.Empty, apiVersion, false);
            }

            //parse serial number based on data length
            string deviceSerial = string.Empty;
            // Payloads of any other length leave the serial empty and the API version at 0, and
            // the serial check below then decides how they are handled.
            if (manufacturerData.Data.Length == manufacturerSerialNumberLength)
            {
                deviceSerial = Encoding.ASCII.GetString(manufacturerData.Data);
            }
            else if (manufacturerData.Data.Length == manufacturerSerialNumberWithApiVersionLength)
            {
                byte[] apiVersionBytes = new byte[2];
                Array.Copy(manufacturerData.Data, manufacturerSerialNumberLength, apiVersionBytes, 0, 2);
                deviceSerial = Encoding.ASCII.GetString(manufacturerData.Data, 0, manufacturerSerialNumberLength);
                // The two trailing bytes are read in the machine's byte order, so bytes 0x02 0x00
                // give version 2 on a little-endian host.
                apiVersion = BitConverter.ToUInt16(apiVersionBytes, 0);
            }

            // The company ID field is reused as flag bits. Its bytes are swapped before the flags
            // are decoded.
            ushort extraFlags = GetCompanyIdAsBigEndian(manufacturerData.CompanyId);

            // Only serials that DeviceSerialnumber.Create accepts go on to the type rules, so the
            // object created there from the same string is never null.
            if (callerio.biOnyx.Shared.Device.DeviceSerialnumber.Create(deviceSerial, false) == null)
            {
                this.logger.LogError("BleAdvertisementV1Parser.GetOnboardingDeviceInfoFromV1ManufacturerData: DeviceSerial[" + deviceSerial + "] is not a known serial number. Ignore it.");
                return new OnboardingDeviceInfo(OnboardingDeviceType.None, deviceSerial, apiVersion, false);
            }

            return GetDeprecatedOnboardingDeviceInfoFromDeviceSerialNumber(deviceSerial, extraFlags, apiVersion);
        }

        private OnboardingDeviceInfo GetDeprecatedOnboardingDeviceInfoFromDeviceSerialNumber(string serial, ushort extraFlags, int apiVersion)
        {
            callerio.biOnyx.Shared.Device.DeviceSerialnumber deviceSerialNumber = callerio.biOnyx.Shared.Device.DeviceSerialnumber.Create(serial, false);

            // The flags are decoded twice: here into onboarding BLE flags for the D line and
            // Ethernet checks, and below into deprecated flags for the X line role checks.
            IEnumerable<extra.DeviceOnboardingBleFlags> extraSail = DeprecatedDeviceOnboardingExtraFlagsHelper.ToDeviceOnboardingBleFlags(extraFlags);
            string debugSail = extra.DeviceOnboardingBleFlagsHelper.ToString(extraSail);

            this.logger.LogInformation("BleAdvertisementV1Parser.GetDeprecatedOnboardingDeviceInfoFromDeviceSerialNumber: DeviceSerial[" + deviceSerialNumber.ToStringFormatted() + "] DeviceOnboardingBleFlags[" + debugSail + "]");

            if (DeviceSerialnumberHelper.IsDline(deviceSerialNumber))
            {
                // A D line device counts as a dUL combi either when its fingerprint combi flag is
                // set or, below, when the API version is under 2, which includes every 16-byte
                // payload (version 0).
                if (extraSail.Contains(extra.DeviceOnboardingBleFlags.DLineCombiFingerprint))
                {
                    return new OnboardingDeviceInfo(OnboardingDeviceType.DLineCombidUL, deviceSerialNumber.Serialnumber, apiVersion, false);
                }
                else if (apiVersion < 2)
                {
                    // dLine card with no extrafields and therefore no apiVersion is a dLine combiUL with fingerprint
                    this.logger.LogWarning($"{Tag}.GetDeprecatedOnboardingDeviceInfoFromDeviceSerialNumber: DeviceSerial[{deviceSerialNumber.ToStringFormatted()}] DeviceOnboardingBleFlags[{debugSail}] ApVersion[{apiVersion}] -> Assuming dLine Combid Device with Fingerprint.");
                    // A D line device with API version 2 or higher and no combi flag matches no
                    // rule here and falls through to the checks below.
                    return new OnboardingDeviceInfo(OnboardingDeviceType.DLineCombidUL, deviceSerialNumber.Serialnumber, apiVersion, false);
                }
            }

            if (DeviceSerialnumberHelper.IsXline(deviceSerialNumber))
            {
                // The Ethernet flag is read only for X line devices; every other onboarding type
                // is created without Ethernet capability.
                bool ethernetOnboardingCapable = extraSail.Contains(extra.DeviceOnboardingBleFlags.EthernetOnboardingCapable);

                var flags = DeprecatedDeviceOnboardingExtraFlagsHelper.GetAsDeprecatedDeviceOnboardingExtraFlags(extraFlags);
                // The core flag is checked before the controller flag, so an advertisement
                // carrying both is treated as an XLineController.
                if (flags.Contains(DeprecatedDeviceOnboardingExtraFlags.IS_DEVICE_CORE))
                {
                    return new OnboardingDeviceInfo(OnboardingDeviceType.XLineController, deviceSerialNumber.Serialnumber, apiVersion, ethernetOnboardingCapable);
                }
                else if (flags.Contains(DeprecatedDeviceOnboardingExtraFlags.IS_DEVICE_CONTROLLER))
                {
                    return new OnboardingDeviceInfo(OnboardingDeviceType.XLineCombidFingerprint, deviceSerialNumber.Serialnumber, apiVersion, ethernetOnboardingCapable);
                }
            }

            // S line devices are recognised but always come back as type None, so ParseScanResult
            // rejects them.
            if (DeviceSerialnumberHelper.IsSline(deviceSerialNumber))
            {
                return new OnboardingDeviceInfo(OnboardingDeviceType.None, deviceSerialNumber.Serialnumber, apiVersion, false);
            }

            // Unmatched devices keep the raw input string here, whereas the branches above return
            // the parsed serial's Serialnumber.
            return new OnboardingDeviceInfo(OnboardingDeviceType.None, serial, apiVersion, false);
        }

        private static ushort GetCompanyIdAsBigEndian(ushort companyIdLittleEndian)
        {
            // GetBytes writes the value in machine order and the big-endian read reverses it on a
            // little-endian host: 0x1234 becomes bytes 34 12 and is read back as 0x3412.
            byte[] data = BitConverter.GetBytes(companyIdLittleEndian);
            return BinaryEncoding.Binary.BigEndian.GetUInt16(data, 0);
        }
    }
}
