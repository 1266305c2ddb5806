/*
 * Keeps one display's Bluetooth LE orientation sensor connected and turns its notifications into
 * screen rotations. A Connect overload looks the device up by ID and finds the GATT service with a
 * fixed UUID. selectCharacteristic then finds the orientation and battery characteristics, and
 * ReadCharacteristic reads each one before SubscribeForValueChanges subscribes to it; a
 * subscription made while initialConnection is set also attaches the connection-status handler.
 * Orientation notifications drive displayFlip, which launches an animation on the UI dispatcher
 * and then rotates the display, while battery notifications update powerLevel.
 * Connection_ValueChanged, a 15-second reconnection timer and system suspend/resume share the
 * connected and subscribedForNotifications flags, and tear down through
 * ClearBluetoothLEDeviceAsync before reconnecting from the stored device ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

using Windows.Devices.Enumeration;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

using Microsoft.Win32;

using System.Windows.Controls;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media.Animation;


using System.Threading;

namespace Jalverel.Client_v1._0
{
    public partial class DeviceManager
    {

        
        /// <summary>
        /// Holds a name in the form \\.\DISPLAYn: displayFlip parses the digits after that prefix
        /// as a 1-based index and passes the whole name to Display.Rotate and App.launchAnimation.
        /// </summary>
        public string displayNumber { get; set; }
        public string serialNumber { get; set; }
        /// <summary>
        /// Set by selectCharacteristic when the matching characteristic is found and set back to
        /// null by clear_Device; the Remove helpers and ClearBluetoothLEDeviceAsync test these for
        /// null before touching them.
        /// </summary>
        private GattCharacteristic selectedCharacteristicOrientation;
        private GattCharacteristic selectedCharacteristicBattery;
        private GattDeviceService gattService;
        public BluetoothLEDevice bluetoothLeDevice;
        /// <summary>
        /// True once a subscription has attached the connection handler or an orientation
        /// notification has arrived; Connection_ValueChanged treats a link that is up while this is
        /// false as not connected and keeps the reconnection timer running.
        /// </summary>
        private bool subscribedForNotifications = false;
        /// <summary>
        /// Last orientation as the decimal string of the characteristic's first byte, normally "0"
        /// to "3"; displayFlip parses it as the starting position of the animation.
        /// </summary>
        private string oldValue = "0";

        /// <summary>
        /// Static, so one value is shared by every DeviceManager; the code here writes only false
        /// to it, on each failure path and when the connection handler is attached.
        /// </summary>
        private static bool connectionEventActive = false;
        private string deviceID;
        /// <summary>
        /// While true, the next subscription attaches the connection-status handler; the
        /// constructors, clear_Device and setInitialConnect set it, and SubscribeForValueChanges
        /// and AddValueChangedHandlerBattery clear it.
        /// </summary>
        private bool initialConnection = false;
        /// <summary>
        /// Written from several threads by Connection_ValueChanged, the orientation handler, the
        /// timer tick and RemoveValueChangedHandlerConnection; ClearBluetoothLEDeviceAsync polls it
        /// and the tick uses it to decide whether to rebuild the connection.
        /// </summary>
        private bool connected = false;
        /// <summary>
        /// Set only when the characteristic query returns a non-success status, and cleared at the
        /// end of ReadCharacteristic.
        /// </summary>
        private bool errorFlag = false;
        /// <summary>
        /// Raised by displayFlip after each rotation; outside code reads it with
        /// getMonitorStateChanged and lowers it with setMonitorStateChanged.
        /// </summary>
        private bool monitorStateChanged = false;
        /// <summary>
        /// Parsed from the battery characteristic's first byte, so 0 to 255 once a read or
        /// notification has succeeded; until then getPowerLevel returns this initial value.
        /// </summary>
        private int powerLevel = 6;
        /// <summary>
        /// Read from MainWindow.settings when the object is constructed, so that field must already
        /// be set by then; displayFlip asks it for the animation type.
        /// </summary>
        private GeneralSettings settings = MainWindow.settings;
        private bool runAnimation = true;

        GattPresentationFormat presentationFormat;


        /// <summary>
        /// Created by setTimer but not started; Connection_ValueChanged, a failed resume, the tick
        /// itself and startReconnectionTimer start it.
        /// </summary>
        System.Timers.Timer reconnectionTimer = null;
        /// <summary>
        /// The unchecked casts turn these HRESULTs, all above int.MaxValue, into the negative ints
        /// that Exception.HResult reports, so they compare directly.
        /// </summary>
        readonly int E_BLUETOOTH_ATT_WRITE_NOT_PERMITTED = unchecked((int)0x80650003);
        readonly int E_BLUETOOTH_ATT_INVALID_PDU = unchecked((int)0x80650004);
        readonly int E_ACCESSDENIED = unchecked((int)0x80070005);
        /// <summary>
        /// Both Connect overloads filter on this code to log an offline radio and report failure
        /// instead of throwing.
        /// </summary>
        readonly int E_DEVICE_NOT_AVAILABLE = unchecked((int)0x800710df);

        /// <summary>
        /// Neither constructor connects, so the caller must call a Connect overload; each stores
        /// the identity, sets initialConnection so the first subscription attaches the connection
        /// handler, builds the stopped timer and listens for suspend and resume.
        /// </summary>
        public DeviceManager(string DisplayNumber, DeviceInformation deviceInfo)
        {
            displayNumber = DisplayNumber;
            deviceID = deviceInfo.Id;
            initialConnection = true;
            setTimer();
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;


            
        }

        /// <summary>
        /// Unlike the DeviceInformation constructor, this one also records the serial number.
        /// </summary>
        public DeviceManager(string DisplayNumber, string deviceId, string SerialNumber)
        {
            displayNumber = DisplayNumber;
            deviceID = deviceId;
            serialNumber = SerialNumber;
            initialConnection = true;
            setTimer();
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
        }

        private void setTimer()
        {
            // 15000 ms with AutoReset, so once started the tick repeats every 15 seconds until
            // stopped; System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI
            // thread.
            reconnectionTimer = new System.Timers.Timer(15000);
            reconnectionTimer.Elapsed += reconnectionTimer_Tick;
            reconnectionTimer.AutoReset = true;
        }

        /// <summary>
        /// Used before each rebuild by the timer tick, on suspend and by disconnect; it returns
        /// true on every path that completes, and a failed descriptor write surfaces as an
        /// exception instead.
        /// </summary>
        public async Task<bool> ClearBluetoothLEDeviceAsync()
        {
            // A device whose connect failed has no characteristic to unsubscribe, and
            // initialConnect and the reconnection timer clear such a device again.
            if (selectedCharacteristicOrientation != null)
            {
                await selectedCharacteristicOrientation.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.None);
            }

            // While this object holds the device the link stays up, so no disconnect report would
            // end the wait: taking the connection handler off counts the device as disconnected.
            RemoveValueChangedHandlerConnection();
            // Polls every 100 ms. RemoveValueChangedHandlerConnection has just set connected
            // false, so the loop normally ends at once; the orientation handler, still attached
            // until clear_Device, can set it true again meanwhile.
            while (connected != false)
            {
                await Task.Delay(100);
            }
            // Handlers are removed and the device is disposed only once it counts as disconnected,
            // so no notification arrives on a half-torn-down object.
            clear_Device();

            return true;
        }

        /// <summary>
        /// Fire-and-forget counterpart of Connect(string): the caller cannot await it or see a
        /// result, service-query exceptions are swallowed, and every service is scanned instead of
        /// stopping at the first match.
        /// </summary>
        public async void Connect(DeviceInformation deviceInfo)
        {
            try
            {
                // FromIdAsync returns null rather than throwing when no device has this ID, hence
                // the check below.
                bluetoothLeDevice = await BluetoothLEDevice.FromIdAsync(deviceInfo.Id.ToString()).AsTask();

                if (bluetoothLeDevice == null)
                {
                    System.Console.WriteLine("Failed to connect to device");
                    connectionEventActive = false;
                }
                    
            }
            catch (Exception ex) when (ex.HResult == E_DEVICE_NOT_AVAILABLE)
            {
                System.Console.WriteLine("Bluetooth radio is offline");
                connectionEventActive = false;

            }
            

            if (bluetoothLeDevice != null)
            {
                GattDeviceServicesResult result = null;
                try
                {
                    // Uncached makes Windows query the device instead of its service cache, so the
                    // list reflects what the device offers now.
                    result = await bluetoothLeDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached).AsTask();
                }
                catch
                {
                    // catching UWP exception 0x8007045b
                    // The request could not be performed because of an I/O device error.
                    // It's too generic exception without error explanation.
                }
             
                if (result != null && result.Status == GattCommunicationStatus.Success)
                {
                    var services = result.Services;

                    System.Console.WriteLine("Found " + services.Count + " Services");
                    foreach (GattDeviceService s in services)
                    {
                        System.Console.WriteLine(DisplayHelpers.GetServiceName(s));

                        // Only the service whose name from DisplayHelpers equals this fixed UUID
                        // string is used; selectCharacteristic reads its characteristics through
                        // the gattService field.
                        if (DisplayHelpers.GetServiceName(s) == "00001523-1212-efde-1523-785feabcd123")
                        {
                            gattService = s;
                            // selectCharacteristic is async void, so it keeps running after this
                            // call returns and the characteristics are read and subscribed in the
                            // background.
                            selectCharacteristic();
                        }
                    }

                }

                else
                {
                    System.Console.WriteLine("Device Unreachable");
                    connectionEventActive = false;

                }
            }
        }
        /// <summary>
        /// Awaitable form used by the timer tick and on resume. True means only that the matching
        /// service was found and characteristic setup has begun; false covers a missing device, an
        /// offline radio, an unreachable device or no matching service. Exceptions from the service
        /// query are not caught here; both callers catch them and restart the reconnection timer.
        /// </summary>
        public async Task<bool> Connect(string deviceId)
        {
            
            try
            {
                bluetoothLeDevice = await BluetoothLEDevice.FromIdAsync(deviceId).AsTask();

                if (bluetoothLeDevice == null)
                { 

                    System.Console.WriteLine("Failed to connect to device");
                    connectionEventActive = false;
                    
                    return false;
                }
            }
            catch (Exception ex) when (ex.HResult == E_DEVICE_NOT_AVAILABLE)
            {
                System.Console.WriteLine("Bluetooth radio is offline");
                connectionEventActive = false;
                
                return false;

            }


            if (bluetoothLeDevice != null)
            {
                GattDeviceServicesResult result = await bluetoothLeDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached).AsTask();

                if (result.Status == GattCommunicationStatus.Success)
                {
                    var services = result.Services;

                    System.Console.WriteLine("Found " + services.Count + " Services");
                    foreach (GattDeviceService s in services)
                    {
                        System.Console.WriteLine(DisplayHelpers.GetServiceName(s));

                        if (DisplayHelpers.GetServiceName(s) == "00001523-1212-efde-1523-785feabcd123")
                        {
                            gattService = s;
                            selectCharacteristic();
                            // Returns at the first matching service, before selectCharacteristic
                            // has finished, so a true result does not mean notifications are
                            // flowing yet.
                            return true;
                        }

                    }

                }
                
                else
                {
                    System.Console.WriteLine("Device Unreachable");
                    connectionEventActive = false;

                    return false;

                }
            }

            // Reached when the service query succeeded but no service matched the UUID.
            return false;
        }


        /// <summary>
        /// Reads gattService, so Connect must have set it first. Any failure leaves an empty list,
        /// so the loop below does nothing and this attempt sets up no subscription or connection
        /// handler.
        /// </summary>
        private async void selectCharacteristic()
        {
            IReadOnlyList<GattCharacteristic> characteristics = null;
            try
            {
                // A denied access status takes the else branch, which, unlike a failed query,
                // leaves errorFlag unset.
                var accessStatus = await gattService.RequestAccessAsync();
                if (accessStatus == DeviceAccessStatus.Allowed)
                {
                    // BT_Code: Get all the child characteristics of a service.
                    var result = await gattService.GetCharacteristicsAsync(BluetoothCacheMode.Uncached).AsTask();
                    System.Console.WriteLine("Gatt Characteristic Result" + result.Status.ToString());

                    if (result.Status == GattCommunicationStatus.Success)
                    {
                        characteristics = result.Characteristics;
                    }
                    else
                    {
                        System.Console.WriteLine("Error accessing service");

                        // On error, act as if there are no characteristics.
                        characteristics = new List<GattCharacteristic>();

                        connectionEventActive = false;
                        errorFlag = true;
                    }
                }
                else
                {
                    System.Console.WriteLine("Error accessing service");

                    // On error, act as if there are no characteristics.
                    characteristics = new List<GattCharacteristic>();
                    connectionEventActive = false;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Resticted Service");
                connectionEventActive = false;
                // On error, act as if there are no characteristics.
                characteristics = new List<GattCharacteristic>();

            }

            // Each match starts ReadCharacteristic without awaiting it, so the orientation and
            // battery reads and their subscriptions run concurrently and may finish in either
            // order.
            foreach (GattCharacteristic c in characteristics)
            {
                System.Console.WriteLine(DisplayHelpers.GetCharacteristicName(c));
                if (DisplayHelpers.GetCharacteristicName(c) == "00001524-1212-efde-1523-785feabcd123")
                {
                    System.Console.WriteLine("Reading Characteristic value - Orientation Service");
                    selectedCharacteristicOrientation = c;
                    ReadCharacteristic(c);

                }
                else if (DisplayHelpers.GetCharacteristicName(c) == "00001525-1212-efde-1523-785feabcd123")
                {
                    System.Console.WriteLine("Reading Characeristic value - Battery Service");
                    selectedCharacteristicBattery = c;
                    ReadCharacteristic(c);
                }
            }
        }






        /// <summary>
        /// Reads the value once, stores it, then subscribes, so the stored position and level are
        /// current before any notification arrives.
        /// </summary>
        private async void ReadCharacteristic(GattCharacteristic characteristic)
        {
            GattReadResult result = await characteristic.ReadValueAsync(BluetoothCacheMode.Uncached).AsTask();
            // The placeholder "null" is logged when the read fails; the last known position and
            // level are kept then, as both are parsed as numbers later.
            string value = "null";
            if (result.Status == GattCommunicationStatus.Success)
            {
                // value is the first byte as a decimal string; for example, a buffer starting with
                // 0x02 gives "2".
                value = FormatValueByPresentation(result.Value, presentationFormat);
                System.Console.WriteLine("Read Result: " + value);
            }
            else
            {
                System.Console.WriteLine("Read Failed: " + result.Status.ToString());
            }
            if (DisplayHelpers.GetCharacteristicName(characteristic) == "00001524-1212-efde-1523-785feabcd123")
            {
                System.Console.WriteLine("Orientation Characteristic Found");
                if (result.Status == GattCommunicationStatus.Success)
                {
                    // Seeding oldValue with the current position means a later notification
                    // reporting that same position is logged as unchanged, so connecting does not
                    // rotate the display.
                    oldValue = value;
                }
                SubscribeForValueChanges(characteristic);
                
            }
            else if (DisplayHelpers.GetCharacteristicName(characteristic) == "00001525-1212-efde-1523-785feabcd123")
            {
                System.Console.WriteLine("Battery Characteristic Found");
                if (result.Status == GattCommunicationStatus.Success)
                {
                    // Runs only on success, so the placeholder is never parsed; the first byte
                    // gives 0 to 255.
                    powerLevel = int.Parse(value);
                }
                // Logs the value even when the read failed, in which case it is the placeholder.
                batteryLevelUpdate(value);
                SubscribeForValueChanges(characteristic);
                
            }

            // Cleared after every read, failed or not. A failed characteristic query reads
            // nothing, so the errorFlag it set stays set until a later attempt gets this far.
            errorFlag = false;

        }

        // Characteristic has subcriptions.
        // Apart from IsIndicate and IsNotify SubscribedClients can also be Read to get the clients subscribed to characteristic.
        private async void SubscribeForValueChanges(GattCharacteristic selectedCharacteristic)
        {
            System.Console.WriteLine("Attempting subsciption to characteristic: " + selectedCharacteristic.Uuid.ToString());
            // If the characteristic offers neither indicate nor notify, None is written, which
            // subscribes to nothing but still counts as success below.
            var cccdValue = GattClientCharacteristicConfigurationDescriptorValue.None;
            // Indicate is chosen over Notify when both are offered.
            if (selectedCharacteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Indicate))
            {
                cccdValue = GattClientCharacteristicConfigurationDescriptorValue.Indicate;
            }

            else if (selectedCharacteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Notify))
            {
                cccdValue = GattClientCharacteristicConfigurationDescriptorValue.Notify;
            }

            try
            {
                var status = await selectedCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(cccdValue).AsTask();
                if (status == GattCommunicationStatus.Success)
                {
                    // Guid.ToString gives lowercase hyphenated text, which is why it can be
                    // compared with these lowercase strings.
                    if (selectedCharacteristic.Uuid.ToString() == "00001524-1212-efde-1523-785feabcd123")
                    {
                        AddValueChangedHandlerOrientation();
                        
                    }

                    else if (selectedCharacteristic.Uuid.ToString() == "00001525-1212-efde-1523-785feabcd123")
                    {
                        AddValueChangedHandlerBattery();
                        
                    }
                    System.Console.WriteLine("Subscribed for value changes for characteristic: " + selectedCharacteristic.Uuid.ToString());
                }
                else
                {
                    System.Console.WriteLine("Error subscribing for value changes");
                    connectionEventActive = false;

                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // This usually happens when a device reports that it support indicate, but it actually doesn't.
                
                System.Console.WriteLine("Error");
                connectionEventActive = false;
            }

            // The connection-status handler is attached only on the first subscription after
            // construction, setInitialConnect(true) or clear_Device, which takes it off. This keeps
            // repeated subscriptions from adding it more than once.
            if (initialConnection == true)
            {
                
                // Runs whether or not the descriptor write above succeeded, so a failed
                // subscription still attaches the connection handler and marks the device as
                // subscribed.
                AddValueChangedHandlerConnection();
                subscribedForNotifications = true;
            }

            // Cleared after any subscription, so when orientation and battery subscribe in turn,
            // only the first to reach the check attaches the handler.
            initialConnection = false;
            
        }

        // Unsubscribe from value changes.
        public async void disconnect()
        {
            // Returns once the device has been unsubscribed and cleared, which leaves
            // selectedCharacteristicOrientation null and nothing more to write.
            await ClearBluetoothLEDeviceAsync();
            if (selectedCharacteristicOrientation == null)
            {
                return;
            }



            try
            {
                var status = await selectedCharacteristicOrientation.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.None).AsTask();

                await Task.Delay(100);

                if (status == GattCommunicationStatus.Success)
                {
                    subscribedForNotifications = false;

                    RemoveValueChangedHandlerOrientation();
                    RemoveValueChangedHandlerBattery();
                    System.Console.WriteLine("Unsubscribed from notifications");
                
                }
                
                else
                {
                    System.Console.WriteLine("Error Unsubscribing from notifications");
                }
                
            }
            catch (UnauthorizedAccessException ex)
            {
                // This usually happens when a device reports that it support notify, but it actually doesn't.
                System.Console.WriteLine("Error");
            }



        }



        // This function is invoked when we receive an event regarding a change in the value of the subscribed to characteristic.
        private void Characteristic_ValueChangedOrientation(GattCharacteristic sender, GattValueChangedEventArgs args)
        {


            // Runs on a Bluetooth callback thread for each orientation notification; any
            // notification is taken as proof of a live, subscribed link.
            String value = FormatValueByPresentation(args.CharacteristicValue, presentationFormat);
            System.Console.WriteLine("Characteristic value changed: " + sender.Uuid.ToString());
            connected = true;
            subscribedForNotifications = true;
            

            if (oldValue == value) //orientation didn't change - no change in the positioning of the display
            {
                System.Console.WriteLine("Values are the same, No change in orientation of display");
                System.Console.WriteLine("Old Value: " + oldValue);
                System.Console.WriteLine("New Value: " + value);
            }
            else //orientation changed - apply changes to display
            {
                System.Console.WriteLine("Orientation Characteristic value changed");
                
                
                // displayFlip runs synchronously up to its first await, and its Dispatcher.Invoke
                // blocks until the animation launch returns, so the animation still sees the
                // previous oldValue before the next line replaces it. Example: oldValue "0" and
                // value "1" animate from 0 to 1, oldValue becomes "1", and about 500 ms later the
                // display turns 270 degrees clockwise.
                displayFlip(value);
                
                oldValue = value;

                
            }


            
        }
        // This function is invoked when we receive an event regarding a change in the value of the subscribed to characteristic.
        private void Characteristic_ValueChangedBattery(GattCharacteristic sender, GattValueChangedEventArgs args)
        {


            String value = FormatValueByPresentation(args.CharacteristicValue, presentationFormat);
            System.Console.WriteLine("Characteristic value changed: " + sender.Uuid.ToString());
            System.Console.WriteLine("Battery Characteristic value changed");

            // Same first-byte parse as the initial read, so powerLevel follows each battery
            // notification.
            powerLevel = int.Parse(value);
            
        }

        // When we receive an event regarding a change in connection status we reconnect.
        private void Connection_ValueChanged(BluetoothLEDevice sender, object args)
        {

            // Uses the field rather than sender, so an event arriving after clear_Device has set
            // it to null is ignored.
            if (bluetoothLeDevice != null)
            {
                System.Console.WriteLine("bluetoothLEDevice.ConnectionStatus: " + bluetoothLeDevice.ConnectionStatus.ToString());
                if (bluetoothLeDevice.ConnectionStatus == BluetoothConnectionStatus.Disconnected)
                {
                    

                    connected = false;
                    
                    reconnectionTimer.Start();
                    subscribedForNotifications = false;

                    System.Console.WriteLine("Connection Status: Disconnected");
                
                }
                else
                {
                    // A link that is up without a subscription counts as not connected, so the
                    // timer keeps ticking and the next tick tears down and reconnects to restore
                    // notifications.
                    if (subscribedForNotifications == false)
                    {
                        connected = false;    
                        reconnectionTimer.Start();

                        
                    }
                    else
                    {
                        connected = true;
                        
                        reconnectionTimer.Stop();
                    }

                    System.Console.WriteLine("Connection Status: Connected");
                }
            }
        }

        private async void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Other modes, such as status changes, fall to the last branch and only log.
            if (e.Mode == PowerModes.Suspend)
            {
                System.Console.WriteLine("Powermode Suspend Running");
                // On suspend the subscription is cleared and the device is released, even while
                // the link is still up. On resume a fresh connection is built from the stored ID.
                await ClearBluetoothLEDeviceAsync();

            }
            else if (e.Mode == PowerModes.Resume)
            {
                System.Console.WriteLine("Powermode Resume Running");
                // The service query can throw on resume; as in the timer tick, the timer retries.
                try
                {
                    await Connect(deviceID);
                }
                catch
                {
                    reconnectionTimer.Start();
                }

            }
            else
            {
                System.Console.WriteLine("Error reconnecting to devices");

            }
        }

        private async void reconnectionTimer_Tick(Object source, ElapsedEventArgs e)
        {

            
            System.Console.WriteLine("Reconnection Timer Firing");

            // connected is false after a disconnect report, after an up-but-unsubscribed link or
            // once the device is cleared; only then is the connection rebuilt.
            if (connected == false)
            {
                // Stopped first so the next 15-second tick cannot start a second rebuild while
                // this one awaits.
                reconnectionTimer.Stop();

                await ClearBluetoothLEDeviceAsync();
                try
                {
                    System.Console.WriteLine("Try catch statement reached");
                    await Connect(deviceID);

                }
                catch
                {
                    reconnectionTimer.Start();

                    // Timer will tick again because connection was not successful

                }
                // Connect returns once the service is found, so this only checks that the link is
                // up right now; if not, the timer keeps retrying every 15 seconds.
                if (bluetoothLeDevice == null || bluetoothLeDevice.ConnectionStatus != BluetoothConnectionStatus.Connected)
                {
                    reconnectionTimer.Start();
                }
                
                
            }
            else
            {
                // A tick that finds the device connected stops the timer.
                connected = true;
                
                reconnectionTimer.Stop();
            }




        }

        /// <summary>
        /// Handlers come off while the characteristic and device references are still set, since
        /// each Remove helper does nothing once they are null; the device is disposed last.
        /// </summary>
        private void clear_Device()
        {
            RemoveValueChangedHandlerBattery();
            RemoveValueChangedHandlerOrientation();
            RemoveValueChangedHandlerConnection();
            // The next connect's first subscription attaches the connection handler again.
            initialConnection = true;
            selectedCharacteristicOrientation = null;
            selectedCharacteristicBattery = null;

            subscribedForNotifications = false;
            bluetoothLeDevice?.Dispose();
            bluetoothLeDevice = null;

        }

        // The data being presented needs to be formatted according to its presentation format
        private String FormatValueByPresentation(IBuffer buffer, GattPresentationFormat format)
        {
            // Only the first byte is used and the format argument is not consulted; for example,
            // bytes 03 00 give "3".
            byte[] data;
            CryptographicBuffer.CopyToByteArray(buffer, out data);
            return data[0].ToString();
        }


        // This function is invoked when we receive an event regarding a change in the value of the subscribed to characteristic.
        // Register to the event handler whenever we subscribe for value changes.
        private void AddValueChangedHandlerOrientation()
        {
            // Assumes selectedCharacteristicOrientation is set; SubscribeForValueChanges calls
            // this only after a successful write on that characteristic.
            System.Console.WriteLine(DisplayHelpers.GetCharacteristicName(selectedCharacteristicOrientation));
            selectedCharacteristicOrientation.ValueChanged += Characteristic_ValueChangedOrientation;
        }

        private void AddValueChangedHandlerBattery()
        {
            System.Console.WriteLine(DisplayHelpers.GetCharacteristicName(selectedCharacteristicBattery));
            selectedCharacteristicBattery.ValueChanged += Characteristic_ValueChangedBattery;
            // Also clears initialConnection, so if the battery subscription finishes first, the
            // check in SubscribeForValueChanges finds it false for both subscriptions and that
            // attempt attaches no connection handler.
            initialConnection = false;
        }

        // Each Remove takes off the handler that its Add attached, and does nothing once the
        // characteristic or device has been cleared.
        private void RemoveValueChangedHandlerOrientation()
        {
            if (selectedCharacteristicOrientation != null)
            {
                selectedCharacteristicOrientation.ValueChanged -= Characteristic_ValueChangedOrientation;
            }
        }

        private void RemoveValueChangedHandlerBattery()
        {
            if (selectedCharacteristicBattery != null)
            {
                selectedCharacteristicBattery.ValueChanged -= Characteristic_ValueChangedBattery;
            }
        }

        // With the connection handler off nothing reports the link any more, so the device
        // counts as disconnected from here on and ClearBluetoothLEDeviceAsync's wait can end.
        public void RemoveValueChangedHandlerConnection()
        {
            if (bluetoothLeDevice != null)
            {
                bluetoothLeDevice.ConnectionStatusChanged -= Connection_ValueChanged;
            }
            // Set false even when the device is already null, so any caller of this public method
            // marks the device disconnected.
            connected = false;
        }

        public void AddValueChangedHandlerConnection()
        {
            System.Console.WriteLine("Connection event handler added");
            
            // Assumes bluetoothLeDevice is set; each call adds another subscription of the
            // handler, and initialConnection is what limits this to once per connection.
            bluetoothLeDevice.ConnectionStatusChanged += Connection_ValueChanged;

            connectionEventActive = false;

            
        }


        private async void displayFlip(String position)
        {
            // Maps positions to rotations: "0" to 0, "1" to 270, "2" to 180 and "3" to 90 degrees
            // clockwise. Any other value skips animation and rotation but is still recorded below.
            if (position == "0")
            {

                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // An animation type of 0 turns animation off. oldValue must still parse as an
                    // integer here, which is why a failed read keeps the last position.
                    if (settings.getAnimationType() != 0 && runAnimation)
                    {
                        App.launchAnimation(int.Parse(oldValue), int.Parse(position), displayNumber);
                    }

                });
                // The 500 ms pause lets the animation begin on the UI thread before the rotation.
                await Task.Delay(500);


                Display.Rotate(displayNumber, Display.Orientations.DEGREES_CW_0);
            }
            else if (position == "1")
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    if (settings.getAnimationType() != 0 && runAnimation)
                    {
                        App.launchAnimation(int.Parse(oldValue), int.Parse(position), displayNumber);
                    }

                });
                await Task.Delay(500);


                Display.Rotate(displayNumber, Display.Orientations.DEGREES_CW_270);

            }
            else if (position == "2")
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    if (settings.getAnimationType() != 0 && runAnimation)
                    {
                        App.launchAnimation(int.Parse(oldValue), int.Parse(position), displayNumber);
                    }

                });
                await Task.Delay(500);


                Display.Rotate(displayNumber, Display.Orientations.DEGREES_CW_180);
            }
            else if (position == "3")
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    if (settings.getAnimationType() != 0 && runAnimation)
                    {
                        App.launchAnimation(int.Parse(oldValue), int.Parse(position), displayNumber);
                    }

                });

                await Task.Delay(500);
              
                Display.Rotate(displayNumber, Display.Orientations.DEGREES_CW_90);
            }

            // Passes the new position and display name to MainWindow whichever branch ran.
            MainWindow.setActiveDevicesListMonitorPosition(position, displayNumber);
            // The display name ends in its 1-based number, so DISPLAY1 sets index 0, as
            // syncMonitorAnimations reads it; a name past DISPLAY3 would index past the array and
            // throw.
            MainWindow.orientationChanged[int.Parse(displayNumber.Substring(@"\\.\DISPLAY".Length)) - 1] = true;
            monitorStateChanged = true;
            runAnimation = true;
        }

        private void batteryLevelUpdate(String battery)
        {
            System.Console.WriteLine("Battery level updated: " + battery);
        }


        private void batteryMonitor(String percentage)
        {
        }

        public int getPowerLevel()
        {
            return powerLevel;
        }

        public bool getSubscribedForNotifications()
        {
            return subscribedForNotifications;
        }
        public bool getMonitorStateChanged()
        {
            return monitorStateChanged;
        }

        public void setMonitorStateChanged(bool state)
        {
            monitorStateChanged = state;
        }
        
        public string getDisplayNumber()
        {
            return displayNumber;
        }

        public bool getConnectionStatus()
        {
            // Reflects connected, which starts false and turns true only when an orientation
            // notification, a connection report or a timer tick says so.
            return connected;
        }

        public String getDeviceId()
        {
            return deviceID;
        }

        public bool getErrorFlag()
        {
            return errorFlag;
        }

        public void stopReconnectionTimer()
        {
            reconnectionTimer.Stop();
        }

        /// <summary>
        /// The first tick comes 15 seconds after this call; a tick that finds the device connected
        /// stops the timer again.
        /// </summary>
        public void startReconnectionTimer()
        {
            reconnectionTimer.Start();
        }

        /// <summary>
        /// Setting true makes the next subscription attach the connection handler again, in
        /// addition to any handler already attached.
        /// </summary>
        public void setInitialConnect(bool status)
        {
            initialConnection = status;
        }


    }

    

}
