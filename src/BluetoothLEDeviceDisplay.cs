using Windows.Devices.Enumeration;

namespace Jalverel.Client_v1._0
{
    /// <summary>
    /// A device found by the watcher, kept by its DeviceInformation.
    /// </summary>
    public class BluetoothLEDeviceDisplay
    {
        public BluetoothLEDeviceDisplay(DeviceInformation deviceInfo)
        {
            DeviceInformation = deviceInfo;
        }

        public DeviceInformation DeviceInformation { get; private set; }

        public string Id => DeviceInformation.Id;

        public void Update(DeviceInformationUpdate deviceInfoUpdate)
        {
            DeviceInformation.Update(deviceInfoUpdate);
        }
    }
}
