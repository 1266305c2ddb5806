using System;
using System.Collections.Generic;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;

namespace Jalverel.Client_v1._0
{
    public static class SearchingUtilities
    {

        private static DeviceInformationCollection pairedDevices;


        /// <summary>
        /// Linear search by Id; returns the first match, or null if none matches.
        /// </summary>
        public static BluetoothLEDeviceDisplay FindBluetoothLEDeviceDisplay(string id, List<BluetoothLEDeviceDisplay> KnownDevices)
        {
            foreach (BluetoothLEDeviceDisplay bleDisplay in KnownDevices)
            {
                if (bleDisplay.Id == id)
                {
                    return bleDisplay;
                }
            }

            return null;
        }

        /// <summary>
        /// Linear search by Id; returns the first match, or null if none matches.
        /// </summary>
        public static DeviceInformation FindUnknownDevices(string id, List<DeviceInformation> UnknownDevices)
        {
            foreach (DeviceInformation bleDeviceInfo in UnknownDevices)
            {
                if (bleDeviceInfo.Id == id)
                {
                    return bleDeviceInfo;
                }
            }
            return null;
        }



        /// <summary>
        /// As async void, this cannot be awaited, and its exceptions do not reach the caller. It
        /// connects one stored device only if that device is currently paired.
        /// </summary>
        public static async void initialConnect(string Name, string deviceId, string displayNumber, string serialNumber)
        {
            //find all paired devices
            pairedDevices = await DeviceInformation.FindAllAsync(BluetoothLEDevice.GetDeviceSelectorFromPairingState(true));

                //iterate entire list of paired devices to match name.
                for (int i = 0; i < pairedDevices.Count; i++)
                 {
                    //check name, also ensures no mobile devices are paired
                    if (pairedDevices[i].Name.Contains("Jalverel"))
                    {
                        //check if deviceId is same as device identifer (more reliable than name attribute)
                        if (pairedDevices[i].Id == deviceId)
                        {
                            //use settings data to find desired device id and connect
                            DeviceManager deviceManager = new DeviceManager(displayNumber, pairedDevices[i]);
                            // The serial lets checkDeviceBindings find the display again by EDID.
                            deviceManager.serialNumber = serialNumber;

                            await deviceManager.Connect(deviceId);

                            //if bluetooth device status is online
                            if (deviceManager.bluetoothLeDevice.ConnectionStatus == BluetoothConnectionStatus.Connected)
                            {
                                MainWindow.connectedDevices.Add(deviceManager);
                                new NotificationManager("Device Connected", "Display " + deviceManager.getDisplayNumber().ToString() + " is now managed");
                            }
                            else
                            {

                                //clear any connection, could be error in paired status
                                await deviceManager.ClearBluetoothLEDeviceAsync();
                            }

                        }
                    }
                }
            
        }
    }
}
