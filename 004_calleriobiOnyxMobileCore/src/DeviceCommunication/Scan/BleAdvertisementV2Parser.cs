/*
 * Turns a BLE scan result into a device connection for onboarding. ParseScanResult takes the
 * 8-digit second serial half from the advertised name, then Parse decodes the manufacturer data.
 * The data holds a fixed layout of flags, API version, a primary and a secondary device
 * descriptor, and the first serial half. An onboarding info DTO built from these props decides
 * whether the onboarding type is accepted, which certificate chain validates the device, and which
 * secondary placeholder SetSecondaryDevice attaches. Every rejection is logged and returns null
 * rather than throwing.
 */
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.Encryption;
using Microsoft.Extensions.Logging;
using Shiny.BluetoothLE.Managed;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan
{
    /// <summary>
    /// BleAdvertisementV2Parser
    /// </summary>
    public class BleAdvertisementV2Parser : BaseBleAdvertisementParser
    {
        /// <summary>
        /// Logger category name, also used as the prefix of the interpolated log messages.
        /// </summary>
        private const string Tag = "BleAdvertisementV2Parser";

        /// <summary>
        /// Size of the fixed layout read by Parse: two 16-bit header fields at offsets 0 and 2,
        /// then two device descriptors. Each descriptor is three 16-bit fields plus one flag byte,
        /// at offsets 4–10 and 11–17. The 8 ASCII digits of the first serial half follow at offsets
        /// 18–25, so 18 + 8 = 26.
        /// </summary>
        private const int MinPayloadLen = 26;

        /// <summary>
        /// Initializes a new instance of the <see cref="BleAdvertisementV2Parser"/> class.
        /// </summary>
        /// <param name="loggerFactory">Microsoft.Extensions.Logging.ILoggerFactory.</param>
        /// <param name="encryptionKeyFactory">IEncryptionKeyProvider.</param>
        /// <param name="runtimePlatform">IRuntimePlatform.</param>
        /// <param name="testConfiguration">TestConfiguration.</param>
        public BleAdvertisementV2Parser(
            ILoggerFactory loggerFactory, 
            IEncryptionKeyProvider encryptionKeyFactory,
            IRuntimePlatform runtimePlatform,
            TestConfiguration testConfiguration) : base(loggerFactory, encryptionKeyFactory, runtimePlatform)
        {
            // Uses the factory handed to the base constructor, which has already run at this
            // point.
            this.logger = this.LoggerFactory.CreateLogger(BleAdvertisementV2Parser.Tag);
            // Kept only for the XLineBase onboarding gate in ParseScanResult.
            this.testConfiguration = testConfiguration;
        }

        private readonly ILogger logger;

        private readonly TestConfiguration testConfiguration;

        /// <inheritdoc />
        public override IDeviceConnection ParseScanResult(
            ManagedScanResult sc, 
            DeviceCertVerificationChainsDto caCertifcates, 
            BleServiceType bleServiceType,
            Dictionary<string, IEnumerable<string>> associatedDevices)
        {
            string snPart;
            // Name wins over LocalName when both are valid 8-digit strings; neither being valid
            // ends the scan entry here.
            if (IsSerialPart1OrPart2(sc.Name))
            {
                snPart = sc.Name;
            }
            else if (this.IsSerialPart1OrPart2(sc.LocalName))
            {
                snPart = sc.LocalName;
            }
            else
            {
                this.logger.LogCritical("BleAdvertisementV2Parser.ParseScanResult: no snPart2 found.");
                return null;
            }

            // ManufacturerData may be null; Parse then fails its length check, so an entry without
            // manufacturer data never yields a connection.
            if (!this.Parse(snPart, sc.ManufacturerData?.Data, out BleAdvertisementV2ParsedProps props))
            {
                this.logger.LogCritical("BleAdvertisementV2Parser.ParseScanResult: Parse: failure.");
                return null;
            }

            var dto = AddOnboardingDeviceTypeInfoDto.CreateV2OnboardingInfos(props);

            if (dto == null)
            {
                this.logger.LogCritical("BleAdvertisementV2Parser.ParseScanResult: AddOnboardingDeviceTypeInfoDto is null.");
                return null;
            }


            // Unknown and InverseControllerCombined are always refused. The two ID-card controller
            // types are refused too unless the test configuration allows XLineBase onboarding.
            var onbordingTyp = dto.GetOnboardingType();

            if (onbordingTyp == OnboardingDeviceType.Unknown
                || onbordingTyp == OnboardingDeviceType.InverseControllerCombined)
            {
                this.logger.LogInformation($"{Tag}.ParseScanResult: onboardingTyp [{onbordingTyp}] is Unknown or currently not allowed.");
                return null;
            }
            else if ((!this.testConfiguration.XLineBaseOnboardingAllowed) && (onbordingTyp == OnboardingDeviceType.TypicalControllerIdCards || onbordingTyp == OnboardingDeviceType.InverseControllerIdentCards))
            {
                this.logger.LogInformation($"{Tag}.ParseScanResult: onboardingTyp [{onbordingTyp}] is Unknown or currently not allowed.");
                return null;
            }

            // The primary device type selects the certificate chain; a device whose type has no
            // chain is dropped instead of being connected unvalidated.
            var deviceType = dto.PrimaryDevice.GetDeviceType();
            if (!caCertifcates.GetSpecificChain(deviceType, out string deviceValidationChain))
            {
                this.logger.LogError($"{Tag}.ParseScanResult: Serial:{props.Serial.ToStringFormatted()} DeviceType:{deviceType} has no device validation key chain.");
                return null;
            }

            // Associated devices are forwarded only when the map has a usable entry for this
            // primary device; otherwise the connection receives null.
            IEnumerable<string> assocDevs = BleAdvertisementV2Parser.ArrangeAssDevs(associatedDevices, dto);

            // Any non-default service type hands the serial to the constructor; the default value
            // hands it null.
            var result = new DeviceConnection(sc.Peripheral, this.RuntimePlatform, this.EncryptionKeyFactory, this.LoggerFactory, deviceValidationChain, (bleServiceType != default(BleServiceType)) ? props.Serial.Serialnumber : null, assocDevs) // if UpdateServiceActive get all information from onboarding service
                             {
                                 // The display name always comes from LocalName, even when the
                                 // serial half was taken from Name.
                                 Name = sc.LocalName,
                                 SerialNumber = props.Serial.Serialnumber,
                                 IsConnectable = sc.IsConnectable.GetValueOrDefault(),

                                 // only paired valores -> if primary wired Ethernet - like LineBase, ...
                                 ConnectionType = dto.IsPrimaryDeviceWiredConnected ? ConnectionType.Wired : ConnectionType.BlueLan,

                                 IsSimulated = false,

                                 // BleUpdate possible if not 0xFF for all devices
                                 IsBleUpdatePossible = dto.IsBleUpdatePossible,

                                 IsBleUpdateRequired = dto.IsBleUpdateRequired,

                                 // (callerioFacePlus onboarding)
                                 IsChargeablePlusMode = dto.IsChargeablePlusMode,

                                 // specific device onboarding type
                                 OnboardingType = onbordingTyp,

                                 // on this api version will onboading of connected devices will handled
                                 ApiVersion = props.ApiVersion,

                                 ProductionDeviceTypeInfo = dto,

                                 // standard BL advertisement stuff
                                 ServiceUuids = sc.ServiceUuids,

                                 DeviceType = dto.PrimaryDevice.GetDeviceType(),

                                 Rssi = sc.Rssi
                             };

            //Kombigeräte -> MiT5
            this.SetSecondaryDevice(result, dto);

            // SetSecondaryDevice reads OnboardingType from the finished object, which is why it
            // runs after the initializer and before returning.
            return result;
        }

        /// <summary>
        /// Picks the associated-device list for the primary device's id, or null when the map
        /// cannot supply one.
        /// </summary>
        private static IEnumerable<string> ArrangeAssDevs(
            Dictionary<string, IEnumerable<string>> associatedDevices, 
            AddOnboardingDeviceTypeInfoDto dto)
        {
            // All four conditions must hold. A single null list under any key makes the result
            // null even when this device's own entry is valid.
            if ((associatedDevices != null) && associatedDevices.Any() && associatedDevices.ContainsKey(dto.PrimaryDevice.DeviceId) && (!associatedDevices.ContainsValue(null)))
            {
                return associatedDevices[dto.PrimaryDevice.DeviceId];
            }

            return null;
        }

        /// <summary>
        /// Only the combined onboarding types (the D-line combination's fingerprint unit among them)
        /// get a placeholder secondary device; every other type leaves SecondaryDevice unset.
        /// </summary>
        private void SetSecondaryDevice(
            DeviceConnection dc, 
            AddOnboardingDeviceTypeInfoDto dto)
        {
            // Switches on the type already stored on the connection, so it depends on the
            // initializer having set OnboardingType.
            switch (dc.OnboardingType)
            {
                case OnboardingDeviceType.XFaceBaseDocked:
                    dc.SecondaryDevice = new DeviceOverviewShortDTO() { DeviceType = DeviceTypeEnum.FaceBase };
                    break;
                case OnboardingDeviceType.DLineCombidUL:
                    dc.SecondaryDevice = new DeviceOverviewShortDTO() { DeviceType = DeviceTypeEnum.DLineFs };
                    break;
                // The primary unit decides direction. A controller primary gets a terminal
                // placeholder and normal onboarding; any other primary gets a controller
                // placeholder and the inverse flag.
                case OnboardingDeviceType.TypicalControllerCombined:
                    if (dto.PrimaryDevice.IsController())
                    {
                        dc.SecondaryDevice = new DeviceOverviewShortDTO() { DeviceType = DeviceTypeEnum.TerminalXpro };
                        dc.IsInverseCombiOnboarding = false;
                    }
                    else
                    {
                        dc.SecondaryDevice = new DeviceOverviewShortDTO() { DeviceType = DeviceTypeEnum.Controller };
                        dc.IsInverseCombiOnboarding = true;
                    }

                    break;
                // Same controller test as above, but IsInverseCombiOnboarding is left untouched
                // here.
                case OnboardingDeviceType.InverseControllerIdentCardsControlUnit:
                    if (dto.PrimaryDevice.IsController())
                    {
                        dc.SecondaryDevice = new DeviceOverviewShortDTO() { DeviceType = DeviceTypeEnum.ControlUnit };
                    }
                    else
                    {
                        dc.SecondaryDevice = new DeviceOverviewShortDTO() { DeviceType = DeviceTypeEnum.Controller };
                    }

                    break;

                // Every other type keeps whatever SecondaryDevice and IsInverseCombiOnboarding the
                // connection already had.
                default: break;
            }
        }

        /// <summary>
        /// Reads the fields in a fixed order, advancing offset by each field's size. Any failed
        /// read or malformed serial logs and returns false. props is assigned a fresh instance
        /// first, so on failure the caller holds a partly filled object.
        /// </summary>
        private bool Parse(string serialPart2, byte[] payload, out BleAdvertisementV2ParsedProps props)
        {
            props = new BleAdvertisementV2ParsedProps();

            if (string.IsNullOrEmpty(serialPart2))
            {
                this.logger.LogCritical("BleAdvertisementV2Parser.Parse: serialPart2 is null or empty.");
                return false;
            }

            // A null payload gives len 0, which is what the log then reports.
            int len = payload?.Length ?? 0;
            if ((payload == null) || (len < BleAdvertisementV2Parser.MinPayloadLen))
            {
                this.logger.LogCritical($"{BleAdvertisementV2Parser.Tag}.Parse: ManufacturerData invalid length: [got:{len} expected minimum: {BleAdvertisementV2Parser.MinPayloadLen}].");
                return false;
            }

            var offset = 0;
            if (!BaseBleAdvertisementParser.ReadInt16BigEndian(payload, offset, out short s))
            {
                this.logger.LogCritical("BleAdvertisementV2Parser.Parse: Read: DeviceOnboardingBleFlags BigEndian failure.");
                return false;
            }

            // Casting through ushort keeps the raw 16-bit pattern: a read of -32767 (0x8001)
            // becomes 32769, so the high bit survives as a flag.
            props.Flags = (DeviceOnboardingBleFlags)(ushort)s; 

            // sizeof(uint16_t);
            offset += 2;
            if (!BaseBleAdvertisementParser.ReadInt16BigEndian(payload, offset, out s))
            {
                this.logger.LogCritical("BleAdvertisementV2Parser.ParseScanResult: Read: ApVersion [ReadInt16BigEndian] failure.");
                return false;
            }

            // Unlike the flags, the API version stays a signed 16-bit value.
            props.ApiVersion = s;

            // sizeof(uint16_t);
            offset += 2;
            // Offsets 4, 6 and 8 hold the primary unit type, line and variant; a false result from
            // the enum reader aborts the whole parse.
            if (!this.ReadInt16BigEndianAsEnum(payload, offset, out DeviceUnitType devUnitType))
            {
                this.logger.LogCritical("BleAdvertisementV2Parser.ParseScanResult: Read: PrimaryDevice:DeviceUnitType failure.");
                return false;
            }

            props.PrimDev = new BleAdvertisementV2DevProps { UnitTyp = devUnitType };

            // sizeof(uint16_t);
            offset += 2;
            if (!this.ReadInt16BigEndianAsEnum(payload, offset, out DeviceLine devLine))
            {
                this.logger.LogCritical("BleAdvertisementV2Parser.ParseScanResult: Read: PrimaryDevice:DeviceLine failure.");
                return false;
            }

            props.PrimDev.Line = devLine;

            // sizeof(uint16_t);
            offset += 2;
            if (!this.ReadInt16BigEndianAsEnum(payload, offset, out DeviceVariant devVariant))
            {
                this.logger.LogCritical("BleAdvertisementV2Parser.ParseScanResult: Read: PrimaryDevice:DeviceVariant failure.");
                return false;
            }

            props.PrimDev.Variant = devVariant;

            // sizeof(uint16_t);
            offset += 2;

            // Offset 10 is a single flag byte, stored raw without interpretation.
            if (!BaseBleAdvertisementParser.ReadByte(payload, offset, out byte bt))
            {
                this.logger.LogCritical("BleAdvertisementV2Parser.ParseScanResult: Read: PrimaryDevice:DeviceFlags failure.");
                return false;
            }

            props.PrimDev.RawFlags = bt;

            // sizeof(uint8_t);
            offset++;
            if (!this.ReadInt16BigEndianAsEnum(payload, offset, out DeviceUnitType devUnitTypSec))
            {
                this.logger.LogCritical("BleAdvertisementV2Parser.ParseScanResult: Read: SecondaryDevice:DeviceUnitType failure.");
                return false;
            }

            props.SecDev = new BleAdvertisementV2DevProps { UnitTyp = devUnitTypSec };

            // sizeof(uint16_t);
            offset += 2;
            if (!this.ReadInt16BigEndianAsEnum(payload, offset, out DeviceLine devLineSec))
            {
                this.logger.LogCritical("BleAdvertisementV2Parser.ParseScanResult: Read: SecondaryDevice:DeviceLine failure.");
                return false;
            }

            props.SecDev.Line = devLineSec;

            // sizeof(uint16_t);
            offset += 2;

            if (!this.ReadInt16BigEndianAsEnum(payload, offset, out DeviceVariant devVariantSec))
            {
                this.logger.LogCritical("BleAdvertisementV2Parser.ParseScanResult: Read: SecondaryDevice:DeviceVariant failure.");
                return false;
            }

            props.SecDev.Variant = devVariantSec;

            // sizeof(uint16_t);
            offset += 2; 

            if (!BaseBleAdvertisementParser.ReadByte(payload, offset, out byte secRawFlag))
            {
                this.logger.LogCritical("BleAdvertisementV2Parser.ParseScanResult: Read: SecondaryDevice:DeviceFlags failure.");
                return false;
            }

            props.SecDev.RawFlags = secRawFlag;

            // sizeof(uint8_t);
            offset += 1;
            // check for index out of range on fix len device serials - because Parse expects only mandatory fix props
            if (offset + 8 > len)
            {
                this.logger.LogCritical("BleAdvertisementV2Parser.ParseScanResult: Read: SerialPart1 failure. Index out of range.");
                return false;
            }

            // The first serial half is the 8 bytes at offset 18, ending exactly at the minimum
            // length of 26; any bytes after offset 25 are ignored.
            var sn = Encoding.ASCII.GetString(payload, offset, 8);

            // The payload half must meet the same 8-digit rule as the name half.
            if (!this.IsSerialPart1OrPart2(sn))
            {
                this.logger.LogCritical("BleAdvertisementV2Parser.ParseScanResult: Read: SerialPart1 failure.");
                return false;
            }

            // Payload half comes first, e.g. "12345678" from the payload and "87654321" from the
            // name give "1234567887654321".
            var ser = this.ReadSerialFromParts(sn, serialPart2);

            if (ser == null)
            {
                this.logger.LogCritical($"BleAdvertisementV2Parser.ParseScanResult: Serial[{sn + serialPart2}] is not well formed.");
                return false;
            }

            props.Serial = ser;

            // Only on this path are Serial and both descriptors fully set.
            return true;
        }

        /// <summary>
        /// Requires exactly 8 characters. char.IsNumber accepts any Unicode numeric character, not
        /// only ASCII 0–9.
        /// </summary>
        private bool IsSerialPart1OrPart2(string snPart)
        {
            return (!string.IsNullOrEmpty(snPart)) && snPart.Length == 8 && snPart.All(char.IsNumber);
        }

        /// <summary>
        /// Returns whatever Create yields for the 16-character string; Parse treats null as a
        /// malformed serial.
        /// </summary>
        private DeviceSerialnumber ReadSerialFromParts(string p1, string p2)
        {
            return DeviceSerialnumber.Create(p1 + p2, false);
        }
    }
}
