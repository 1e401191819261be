// Stands in for Shiny.BluetoothLE's ScanConfig (the filter of a scan).
using System.Collections.Generic;

namespace Shiny.BluetoothLE
{
    public class ScanConfig
    {
        /// <summary>
        /// Only peripherals advertising one of these service UUIDs are reported; empty reports all.
        /// </summary>
        public List<string> ServiceUuids { get; set; } = new List<string>();
    }
}
