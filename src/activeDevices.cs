/*
 * Holds one remembered device: name, identifier, connection flag, orientation code, bound monitor,
 * battery level and serial number. DeviceSerialization saves a list of these and resets connected
 * to false on every load. ToString builds a multi-line status block from the fields.
 */
using System;

namespace Jalverel.Client_v1._0 {
    [Serializable]
    public class activeDevices
    {
        #region Variable Declaration
        public string deviceName { get; set; }
        public string deviceId { get; set; }
        /// <summary>
        /// Always false right after DeviceSerialization.loadDevice, whatever value was saved.
        /// </summary>
        public bool connected { get; set; }
        /// <summary>
        /// Orientation code: 0 landscape, 1 portrait, 2 flipped landscape, 3 flipped portrait, as
        /// mapped in ToString.
        /// </summary>
        public int monitorPosition { get; set; }
        public string monitor { get; set; }
        public int batteryLevel { get; set; }
        public string serialNumber { get; set; }
        #endregion

        #region Constructor
        public activeDevices(string DeviceName, string DeviceId, int MonitorPosition, string Monitor, int BatteryLevel, bool Connected, string SerialNumber) 
        {
            deviceName = DeviceName;
            deviceId = DeviceId;
            monitorPosition = MonitorPosition;
            monitor = Monitor;
            batteryLevel = BatteryLevel;
            connected = Connected;
            serialNumber = SerialNumber;
        }
        #endregion

        public override string ToString()
        {
            string status = "";
            if (connected)
            {
                status = "Connected";
            }
            else
            {
                status = "Disconnected";
            }

            string position = "";
            if (monitorPosition == 0) {
                position = "Landscape";
            }
            else if(monitorPosition == 1)
            {
                position = "Portrait";
            }
            else if (monitorPosition == 2)
            {
                position = "Landscape (Flipped)";
            }
            else if (monitorPosition == 3)
            {
                position = "Portrait (Flipped)";
            }
            else
            {
                // Codes outside 0 to 3 give an empty position line.
                position = "";
            }
            // Only the last 17 characters of deviceId are shown, so deviceId must be at least 17
            // characters long; monitor must also be non-null.
            return "\n" + "Name: " + deviceName + "\nID: " + deviceId.Substring(deviceId.Length - 17) + "\nStatus: " + status + "\nPosition: " + position + "\nBound Display: " + monitor.ToString() + "\n";
        }
    }
}
