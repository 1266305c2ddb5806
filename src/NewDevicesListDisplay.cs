/*
 * Pairs a device name with its identifier for display in a list; ToString gives a multi-line block
 * with both values between leading and trailing newlines.
 */
namespace Jalverel.Client_v1._0
{
    public class NewDevicesListDisplay
    {
        #region Variable Declaration
        public string deviceName { get; set; }
        public string deviceId { get; set; }
        #endregion

        #region Constructor
        public NewDevicesListDisplay(string DeviceName, string DeviceId) 
        {
            deviceName = DeviceName;
            deviceId = DeviceId;
        }

        public override string ToString()
        {
            return "\n" + "Device Name: " + deviceName + "\nDevice Id: " + deviceId + "\n";
        }
        #endregion
    }
}
