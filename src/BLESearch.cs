using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
#if !__ANDROID__ && !__IOS__ && !WINDOWS_UWP
using Windows.Storage.Streams;
using Windows.Devices.Enumeration;
using System.Collections.Concurrent;

namespace Jalverel.Client_v1._0
{
    public class BLESearch
    {
        private bool MOSDeviceFound = false;
        private string deviceName;
        private string deviceId = null;
        private DeviceWatcher deviceWatcher = null;
        private DeviceInformation deviceInformation;

        public List<BluetoothLEDeviceDisplay> newDevices = new List<BluetoothLEDeviceDisplay>();
        public List<BluetoothLEDeviceDisplay> KnownDevices = new List<BluetoothLEDeviceDisplay>();
        private List<DeviceInformation> UnknownDevices = new List<DeviceInformation>();

        public BLESearch(string DeviceName, string DeviceId = null)
        {
            this.deviceName = DeviceName;
            if (DeviceId != null)
            {
                this.deviceId = DeviceId;
            }

            startWatcher();
            return;
        }

        public void startWatcher()
        {
            string[] requestedProperties = { "System.Devices.Aep.DeviceAddress", "System.Devices.Aep.IsConnected", "System.Devices.Aep.Bluetooth.Le.IsConnectable" };
            string aqsAllBluetoothLEDevices = "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")";

            // Added, Updated, and Removed are required to get all nearby devices
            deviceWatcher = DeviceInformation.CreateWatcher(aqsAllBluetoothLEDevices, requestedProperties, DeviceInformationKind.AssociationEndpoint);

            // Hook up handlers for the watcher events before starting the watcher
            deviceWatcher.Added += DeviceWatcher_Added;
            deviceWatcher.Updated += DeviceWatcher_Updated;
            deviceWatcher.Removed += DeviceWatcher_Removed;

            deviceWatcher.Start();
        }

        private void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation deviceInfo)
        {
            if (sender == this.deviceWatcher)
            {
                // Make sure device isn't already present in the list.
                if (SearchingUtilities.FindBluetoothLEDeviceDisplay(deviceInfo.Id, KnownDevices) == null)
                {
                    if (deviceInfo.Name == this.deviceName)
                    {
                        this.deviceInformation = deviceInfo;
                        this.MOSDeviceFound = true;

                        // Add device to the known and new device lists
                        this.KnownDevices.Add(new BluetoothLEDeviceDisplay(deviceInfo));
                        this.newDevices.Add(new BluetoothLEDeviceDisplay(deviceInfo));
                    }
                    else

                    {
                        // Add it to a list in case the name gets updated later.
                        this.UnknownDevices.Add(deviceInfo);
                    }
                }
            }
        }

        private void DeviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
            if (sender == this.deviceWatcher)
            {
                // Find the corresponding updated DeviceInformation in the collection and pass the update object
                // to the Update method of the existing DeviceInformation. This automatically updates the object
                // for us.
                BluetoothLEDeviceDisplay bleDeviceDisplay = SearchingUtilities.FindBluetoothLEDeviceDisplay(deviceInfoUpdate.Id, KnownDevices);
                if (bleDeviceDisplay != null)
                {
                    bleDeviceDisplay.Update(deviceInfoUpdate);
                }
                else
                {
                    // If we can't find it in the known devices list, see if it's in the unknown devices list
                    // so we can update it to a known device.
                    DeviceInformation deviceInfo = SearchingUtilities.FindUnknownDevices(deviceInfoUpdate.Id, this.UnknownDevices);
                    if (deviceInfo != null)
                    {
                        deviceInfo.Update(deviceInfoUpdate);

                        // Check whether the updated DeviceInformation now has the name searched for,
                        // and take it as DeviceWatcher_Added takes a device found by that name.
                        if (deviceInfo.Name == this.deviceName)
                        {
                            this.deviceInformation = deviceInfo;
                            this.MOSDeviceFound = true;

                            // Add it to the end of the known and new device lists.
                            this.KnownDevices.Add(new BluetoothLEDeviceDisplay(deviceInfo));
                            this.newDevices.Add(new BluetoothLEDeviceDisplay(deviceInfo));

                            // Remove from the unknown device list.
                            this.UnknownDevices.Remove(deviceInfo);
                        }
                    }
                }
            }
        }

        private void DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
            // Protect against race condition if the task runs after the app stopped the deviceWatcher.
            if (sender == this.deviceWatcher)
            {
                // Find the corresponding DeviceInformation in the collection and remove it

                BluetoothLEDeviceDisplay bleDeviceDisplay = SearchingUtilities.FindBluetoothLEDeviceDisplay(deviceInfoUpdate.Id, KnownDevices);
                if (bleDeviceDisplay != null)
                {
                    this.KnownDevices.Remove(bleDeviceDisplay);
                }

                DeviceInformation deviceInfo = SearchingUtilities.FindUnknownDevices(deviceInfoUpdate.Id, this.UnknownDevices);
                if (deviceInfo != null)
                {
                    this.UnknownDevices.Remove(deviceInfo);
                }
            }
        }

        public int getNumberOfDevices()
        {
            return this.KnownDevices.Count;
        }

        public string getDeviceName()
        {
            return this.deviceName;
        }

        public string getDeviceId()
        {
            return this.deviceInformation.Id.ToString();
        }

        public Windows.Devices.Enumeration.DeviceInformation getDeviceInformation()
        {
            return this.deviceInformation;
        }

        public bool getMOSDeviceFound()
        {
            return this.MOSDeviceFound;
        }

        // Setters
        public void setDeviceName(string deviceName)
        {
            this.deviceName = deviceName;
        }

        public void setDeviceInformation(DeviceInformation deviceInformation)
        {
            this.deviceInformation = deviceInformation;
        }

        public void clearNewDevicesList()
        {
            this.newDevices.Clear();
        }
    }
}
#endif
