/*
 * Reads the firmware update GATT service of a connected device and decodes its characteristics
 * into firmware update properties. ReadFirmwareUpdateServiceCharacteristicsAsync skips every
 * service except the one with the b700 UUID and reads each of its characteristic values in turn.
 * The UUID/value pairs then go to ParseBleFirmwareUpdateService in little-endian order. That
 * parser, also callable directly, requires all nine characteristics b701–b709 and fails as a whole
 * if any value cannot be decoded. Each matching service that parses adds one entry to the returned
 * information.
 */
using callerio.biOnyx.Shared.Extensions;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Microsoft.Extensions.Logging;
using Shiny.BluetoothLE;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan
{
    using static callerio.biOnyx.Shared.Extensions.BinaryExtensionMethods;

    /// <summary>
    /// BleFirmwareUpdateServiceParser
    /// </summary>
    public static class BleFirmwareUpdateServiceParser
    {
        /// <summary>
        /// The characteristics that must all be present, matched by UUID string, before parsing
        /// starts; extra characteristics are ignored.
        /// </summary>
        private static readonly IEnumerable<string> MandatoryCharactericsUuids = new List<string>()
                            {
                                 "3ed1b701-c0c9-4674-91f9-c2f0afce273c",
                                 "3ed1b702-c0c9-4674-91f9-c2f0afce273c",
                                 "3ed1b703-c0c9-4674-91f9-c2f0afce273c",
                                 "3ed1b704-c0c9-4674-91f9-c2f0afce273c",
                                 "3ed1b705-c0c9-4674-91f9-c2f0afce273c",
                                 "3ed1b706-c0c9-4674-91f9-c2f0afce273c",
                                 "3ed1b707-c0c9-4674-91f9-c2f0afce273c",
                                 "3ed1b708-c0c9-4674-91f9-c2f0afce273c",
                                 "3ed1b709-c0c9-4674-91f9-c2f0afce273c"
                            };

        /// <summary>
        /// Gets BleFirmwareUpdateInformation
        /// </summary>
        /// <param name="services">services.</param>
        /// <param name="logger">ILogger.</param>
        /// <param name="token">CancellationToken.</param>
        /// <returns>BleFirmwareUpdateInformation.</returns>
        public static async Task<BleFirmwareUpdateInformation> ReadFirmwareUpdateServiceCharacteristicsAsync(this IList<IGattService> services,
                                                                                                                  ILogger logger,
                                                                                                                  CancellationToken token = default)
        {
            var bleFirmwareUpdateProperties = new List<BleFirmwareUpdateProperties>();

            // Only a null list gives null. An empty list, or one without the update service, gives
            // an information object with no entries.
            if (services == null)
            {
                return null;
            }

            foreach (var service in services)
            {
                logger.LogDebug("BLE Connection Service: " + service.Uuid);

                if (service.Uuid != "3ed1b700-c0c9-4674-91f9-c2f0afce273c")
                {
                    continue;
                }

                // Characteristics are fetched and read only for the update service, so other
                // services cost no reads.
                var chars = await service.GetCharacteristicsAsync(token).ConfigureAwait(true);
                var characteristicsData = await ReadCharacteristicsDataAsync(chars).ConfigureAwait(false);

                // A service whose data fails to parse is skipped without a log entry.
                if (ParseBleFirmwareUpdateService(characteristicsData, Endianness.LittleEndian, out BleFirmwareUpdateProperties props))
                {
                    bleFirmwareUpdateProperties.Add(props);
                }
            }

            return new BleFirmwareUpdateInformation(bleFirmwareUpdateProperties);
        }

        /// <summary>
        /// Gets a value indicating whether ParseBleFirmwareUpdateService.
        /// </summary>
        /// <param name="characteristics">IEnumerable of characteristics uuid and data pair.</param>
        /// <param name="endianness">Endianness.</param>
        /// <param name="parsedBleFirmwareUpdateProperties">BleFirmwareUpdateProperties.</param>
        /// <returns>bool.</returns>
        public static bool ParseBleFirmwareUpdateService(IEnumerable<(string Uuid, byte[] Data)> characteristics,
                                                         Endianness endianness,
                                                         out BleFirmwareUpdateProperties parsedBleFirmwareUpdateProperties)
        {
            // Stays Null until every check passes, so every false return hands out
            // BleFirmwareUpdateProperties.Null.
            parsedBleFirmwareUpdateProperties = BleFirmwareUpdateProperties.Null;

            // Presence is checked by UUID only; a present characteristic with null data passes
            // here and is judged per field below.
            var mandatoryCharsMisssing = !MandatoryCharactericsUuids.All((uuid) =>
            {
                return characteristics.Any(x => x.Uuid == uuid);
            });

            if (mandatoryCharsMisssing)
            {
                return false;
            }

            // On a true return every short here has been overwritten, because each field's
            // characteristic is mandatory and must decode. Only productionParameters and
            // lastValidationChainUwVersion can remain null, when their data is null.
            short bleGenRevision = -1;
            string lastVersionApi = null;
            ProductionParameters productionParameters = null;
            Version lastValidationChainUwVersion = null;
            short minimalBleRevision = -1;
            short colorCode = -1;
            short flashSize = -1;
            short pageSize = -1;
            short stackBootLoaderBorder = -1;

            // A UUID listed more than once is processed each time: later values overwrite earlier
            // ones, and any failing copy fails the whole parse.
            foreach (var (Uuid, Data) in characteristics)
            {
                if (Uuid == "3ed1b701-c0c9-4674-91f9-c2f0afce273c")
                {
                    var data = Data;
                    if ((data != null) && data.Any())
                    {
                        // Only the first byte counts, e.g. {0x03, 0x00} gives revision 3.
                        bleGenRevision = data[0];
                    }
                    else
                    {
                        return false;
                    }
                }

                if (Uuid == "3ed1b702-c0c9-4674-91f9-c2f0afce273c")
                {
                    var data = Data;
                    if ((data != null))
                    {
                        // An empty array yields an empty string and still passes.
                        lastVersionApi = System.Text.Encoding.ASCII.GetString(data);
                    }
                    else
                    {
                        return false;
                    }
                }

                if (Uuid == "3ed1b703-c0c9-4674-91f9-c2f0afce273c")
                {
                    var data = Data;
                    // Null data is accepted and leaves productionParameters null; only non-null
                    // data that TryParse rejects fails.
                    if ((data != null) && (!ProductionParameters.TryParse(data, endianness, ref productionParameters)))
                    {
                        return false;
                    }
                }

                if (Uuid == "3ed1b704-c0c9-4674-91f9-c2f0afce273c")
                {
                    var data = Data;
                    // Null data is skipped. Text such as "1.2.3" parses, while "1" or non-numeric
                    // text makes Version.TryParse fail.
                    if ((data != null) && (!Version.TryParse(System.Text.Encoding.ASCII.GetString(data), out lastValidationChainUwVersion)))
                    {
                        return false;
                    }
                }

                // The last five characteristics need non-null data that TryParseToInt16 can decode
                // in the given endianness.
                if ((Uuid == "3ed1b705-c0c9-4674-91f9-c2f0afce273c") && (!TryParseToInt16(Data, endianness, out minimalBleRevision)))
                {
                    return false;
                }

                if ((Uuid == "3ed1b706-c0c9-4674-91f9-c2f0afce273c") && (!TryParseToInt16(Data, endianness, out colorCode)))
                {
                    return false;
                }

                if ((Uuid == "3ed1b707-c0c9-4674-91f9-c2f0afce273c") && (!TryParseToInt16(Data, endianness, out flashSize)))
                {
                    return false;
                }

                if ((Uuid == "3ed1b708-c0c9-4674-91f9-c2f0afce273c") && (!TryParseToInt16(Data, endianness, out pageSize)))
                {
                    return false;
                }

                if ((Uuid == "3ed1b709-c0c9-4674-91f9-c2f0afce273c") && (!TryParseToInt16(Data, endianness, out stackBootLoaderBorder)))
                {
                    return false;
                }
            }

            parsedBleFirmwareUpdateProperties = new BleFirmwareUpdateProperties(
                   bleGenRevision,
                   lastVersionApi,
                   productionParameters,
                   lastValidationChainUwVersion,
                   minimalBleRevision,
                   colorCode,
                   flashSize,
                   pageSize,
                   stackBootLoaderBorder);

            return true;
        }

        /// <summary>
        /// Reads the characteristics one after another. A null read result is stored as null Data,
        /// leaving the parser to decide whether that is acceptable.
        /// </summary>
        private static async Task<IList<(string Uuid, byte[] Data)>> ReadCharacteristicsDataAsync(IList<IGattCharacteristic> characteristics)
        {
            var characteristicsData = new List<(string Uuid, byte[] Data)>();

            foreach (var characteristic in characteristics)
            {
                var result = await characteristic.ReadAsync().ConfigureAwait(false);
                characteristicsData.Add((Uuid: characteristic.Uuid, Data: result?.Data));
            }

            return characteristicsData;
        }

        /// <summary>
        /// Any exception from ToInt16 is swallowed and reported like null data: false with -1.
        /// </summary>
        private static bool TryParseToInt16(byte[] data, Endianness endianness, out short result)
        {
            try
            {
                if (data != null)
                {
                    result = data.ToInt16(endianness);
                    return true;
                }
            }
            catch
            {
                // ignored
            }

            result = -1;
            return false;
        }
    }
}
