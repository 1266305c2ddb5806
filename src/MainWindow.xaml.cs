/*
 * Binds paired Bluetooth LE devices to displays and rotates those displays, all from one window.
 * The constructor builds the rotation storyboards for the three monitor buttons, reads the
 * displays, applies the saved settings, loads the saved bindings and starts two timers. Every
 * second the dispatcher timer starts the background worker, which removes neighbouring duplicate
 * managers and counts the monitors over WMI; its completion handler plays button animations for
 * flagged orientation changes, updates the monitor buttons and runs one update check. Every 15
 * seconds the reconnection timer copies each manager's subscription state into its binding and,
 * when there are fewer managers than bindings, tries to reconnect one device. The static
 * activeDevicesList holds the bindings, which DeviceSerialization saves after each bind or forget,
 * and connectedDevices holds the live DeviceManager objects. All handlers work on the UI thread;
 * only the WMI count runs on a worker thread.
 */
using Jalverel.Client_v1._0.Data_Structures;
using Jalverel.Client_v1._0.DisplayIdentification;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Windows.Devices.Enumeration;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Timers;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Interop;
using System.Diagnostics.Eventing.Reader;
using NotificationManager = Jalverel.Client_v1._0.NotificationManager;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using MenuItem = System.Windows.Controls.MenuItem;
using System.Windows.Forms;
using Velopack;
using WindowState = System.Windows.WindowState;


namespace Jalverel.Client_v1._0
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Index into newDevicesList of the device chosen in LBNewDevices.
        /// LBNewDevices_SelectionChanged sets it and btnConnectND_Clicked reads it. It starts at 0
        /// and keeps its last value when a selection finds no match.
        /// </summary>
        private int selectedDeviceIndex = 0;

        /// <summary>
        /// Paired devices from the last search that are not yet bound. btnSearch_Click clears and
        /// refills it, and LBNewDevices shows one row for each entry, in the same order.
        /// </summary>
        private List<DeviceInformation> newDevicesList = new List<DeviceInformation>();

        /// <summary>
        /// Display name that the rotation buttons act on, such as \\.\DISPLAY2. A monitor button or
        /// the bind step sets it. Until then the rotation handlers show lblMainWarning and do
        /// nothing.
        /// </summary>
        private string selectedMonitor = "";

        /// <summary>
        /// Bindings between a device and a monitor, with name, id, monitor, position, connected
        /// flag and serial. They are loaded at startup and saved after each bind or forget. Both
        /// device list boxes show this same instance, and the static
        /// setActiveDevicesListMonitorPosition edits it.
        /// </summary>
        private static List<activeDevices> activeDevicesList = new List<activeDevices>();

        /// <summary>
        /// Live DeviceManager objects. An entry is added only after a successful Connect and
        /// removed only by btnForget_Click. cleanConnectedDevicesList drops neighbouring entries
        /// that have the same id.
        /// </summary>
        public static List<DeviceManager> connectedDevices = new List<DeviceManager>();

        /// <summary>
        /// EDID data of the current displays, shown in LBActiveDisplays. The constructor fills it
        /// and btnRefreshDisplayList_Click replaces it.
        /// </summary>
        public static List<EDIDInformation> displayInformation = new List<EDIDInformation>();

        /// <summary>
        /// One-second UI timer that drives the background worker, the list refreshes and the
        /// battery rings.
        /// </summary>
        private DispatcherTimer dispatcherTimer;

        /// <summary>
        /// One flag for each of displays 1 to 3, at index 0 to 2. syncMonitorAnimations plays the
        /// button animation for a set flag and then clears it.
        /// </summary>
        public static bool[] orientationChanged = new bool[3];

        /// <summary>
        /// Fires every 15 seconds. Each tick is posted to the dispatcher, so the lists are only
        /// touched on the UI thread.
        /// </summary>
        private System.Timers.Timer reconnectionTimer;

        /// <summary>
        /// Monitor count last applied to the buttons and to lblConnectedDisplays. It starts at 0,
        /// so the first worker run that counts one or more monitors triggers
        /// syncMonitorInformation.
        /// </summary>
        private int numberOfMonitorsPrime;
        /// <summary>
        /// Latest WMI monitor count. It is written on the worker thread and read in the completion
        /// handler, which runs only after DoWork has finished.
        /// </summary>
        private int numberOfMonitors;

        /// <summary>
        /// One-shot request for an update check. The constructor sets it when auto-check is on, and
        /// the completion handler clears it before awaiting UpdateApp, so each start checks once.
        /// </summary>
        private bool checkUpdates = false;


        /// <summary>
        /// Opened writable (second argument true) so the start-with-Windows toggle can set and
        /// delete its value under the current user's Run key.
        /// </summary>
        Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);

        /// <summary>
        /// Shared settings object. Each toggle saves it right after changing a value, and closing
        /// the window saves it again.
        /// </summary>
        public static GeneralSettings settings = new GeneralSettings();

        /// <summary>
        /// WMI query for Plug and Play entities whose service is "monitor". The number of results
        /// is taken as the number of connected monitors, and the same searcher is reused on every
        /// worker run.
        /// </summary>
        private ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2",
            "SELECT * FROM Win32_PnPEntity where service=\"monitor\"");

        /// <summary>
        /// Runs the WMI monitor count off the UI thread. dispatcherTimer_Tick starts it only while
        /// it is idle.
        /// </summary>
        private BackgroundWorker backgroundWorker = new BackgroundWorker();

        /// <summary>
        /// The single tray icon. createNotificationIcon sets it up again on each call, and the exit
        /// handler disposes it.
        /// </summary>
        private NotifyIcon notifyIcon = new NotifyIcon();

        public MainWindow()
        {

            // Velopack's startup handling runs before any window content is created or any device
            // work starts.
            VelopackApp.Build().Run();

            InitializeComponent();

            // A relative origin of (0.5, 0.5) is the centre of the element, so each monitor button
            // turns about its own middle.
            Point p = new Point(0.5, 0.5);

            // The storyboards animate (UIElement.RenderTransform).(RotateTransform.Angle), and
            // that path resolves only when RenderTransform is a RotateTransform. So each button
            // gets its own transform before any animation starts.
            this.btnMonitor2.RenderTransform = new RotateTransform();
            btnMonitor2.RenderTransformOrigin = p;

            this.btnMonitor1.RenderTransform = new RotateTransform();
            btnMonitor1.RenderTransformOrigin = p;

            this.btnMonitor3.RenderTransform = new RotateTransform();
            btnMonitor3.RenderTransformOrigin = p;

            // Each button has two storyboards: FW turns it from 0 to 90 degrees, for portrait, and
            // BW turns it from 90 back to 0, for landscape.
            Storyboard sbBtnMonitor2FW = new Storyboard();
            Storyboard sbBtnMonitor2BW = new Storyboard();

            Storyboard sbBtnMonitor1FW = new Storyboard();
            Storyboard sbBtnMonitor1BW = new Storyboard();

            Storyboard sbBtnMonitor3FW = new Storyboard();
            Storyboard sbBtnMonitor3BW = new Storyboard();


            // Only this storyboard has an explicit Duration. All six animations copy its 0.7 s,
            // and the storyboards without a Duration take the length of their single child, also
            // 0.7 s.
            sbBtnMonitor2FW.Duration = TimeSpan.FromSeconds(.7);
            DoubleAnimation doubleAnimationMonitor2FW = new DoubleAnimation
            {
                From = 0,
                To = 90,
                Duration = sbBtnMonitor2FW.Duration
            };
            // From is set explicitly, so a BW run always jumps to 90 first and then turns to 0,
            // even when the button already sits at 0. The same holds for FW starting at 0.
            DoubleAnimation doubleAnimationMonitor2BW = new DoubleAnimation
            {
                From = 90,
                To = 0,
                Duration = sbBtnMonitor2FW.Duration
            };

            DoubleAnimation doubleAnimationMonitor1FW = new DoubleAnimation
            {
                From = 0,
                To = 90,
                Duration = sbBtnMonitor2FW.Duration
            };
            DoubleAnimation doubleAnimationMonitor1BW = new DoubleAnimation
            {
                From = 90,
                To = 0,
                Duration = sbBtnMonitor2FW.Duration
            };

            DoubleAnimation doubleAnimationMonitor3FW = new DoubleAnimation
            {
                From = 0,
                To = 90,
                Duration = sbBtnMonitor2FW.Duration
            };
            DoubleAnimation doubleAnimationMonitor3BW = new DoubleAnimation
            {
                From = 90,
                To = 0,
                Duration = sbBtnMonitor2FW.Duration
            };


            // The targets are set as element references, not by name, so the storyboards can be
            // started without a name scope.
            Storyboard.SetTarget(doubleAnimationMonitor2FW, btnMonitor2);
            Storyboard.SetTarget(doubleAnimationMonitor2BW, btnMonitor2);
            Storyboard.SetTarget(doubleAnimationMonitor1FW, btnMonitor1);
            Storyboard.SetTarget(doubleAnimationMonitor1BW, btnMonitor1);
            Storyboard.SetTarget(doubleAnimationMonitor3FW, btnMonitor3);
            Storyboard.SetTarget(doubleAnimationMonitor3BW, btnMonitor3);


            Storyboard.SetTargetProperty(doubleAnimationMonitor2FW,
                new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
            Storyboard.SetTargetProperty(doubleAnimationMonitor2BW,
                new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));

            Storyboard.SetTargetProperty(doubleAnimationMonitor1FW,
                new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
            Storyboard.SetTargetProperty(doubleAnimationMonitor1BW,
                new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));

            Storyboard.SetTargetProperty(doubleAnimationMonitor3FW,
                new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
            Storyboard.SetTargetProperty(doubleAnimationMonitor3BW,
                new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));

            sbBtnMonitor2FW.Children.Add(doubleAnimationMonitor2FW);
            sbBtnMonitor2BW.Children.Add(doubleAnimationMonitor2BW);

            sbBtnMonitor1FW.Children.Add(doubleAnimationMonitor1FW);
            sbBtnMonitor1BW.Children.Add(doubleAnimationMonitor1BW);

            sbBtnMonitor3FW.Children.Add(doubleAnimationMonitor3FW);
            sbBtnMonitor3BW.Children.Add(doubleAnimationMonitor3BW);


            // These keys are the ones btnMonitorAnimations looks up. Adding a key that already
            // exists would throw, so these calls belong only in the constructor.
            this.Resources.Add("btnMonitor2AnimationFW", sbBtnMonitor2FW);
            this.Resources.Add("btnMonitor2AnimationBW", sbBtnMonitor2BW);

            this.Resources.Add("btnMonitor1AnimationFW", sbBtnMonitor1FW);
            this.Resources.Add("btnMonitor1AnimationBW", sbBtnMonitor1BW);

            this.Resources.Add("btnMonitor3AnimationFW", sbBtnMonitor3FW);
            this.Resources.Add("btnMonitor3AnimationBW", sbBtnMonitor3BW);

            // ApplicationIdle priority means a tick runs only when the dispatcher has no input or
            // rendering work waiting.
            this.dispatcherTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.ApplicationIdle);

            this.dispatcherTimer.Tick += new System.EventHandler(dispatcherTimer_Tick);

            this.dispatcherTimer.Interval = new TimeSpan(0, 0, 1);

            this.dispatcherTimer.Start();

            // The interval is 15 * 1000 ms = 15 seconds. System.Timers.Timer raises Elapsed on a
            // thread-pool thread, so each tick is handed to the UI dispatcher, the one thread that
            // uses the device lists.
            this.reconnectionTimer = new System.Timers.Timer(15*1000);

            // The lambda passes the timer's sender and arguments through, so
            // reconnectionTimer_Tick runs on the UI thread with the same values.
            this.reconnectionTimer.Elapsed += (timerSender, timerArgs) => Dispatcher.InvokeAsync(() => reconnectionTimer_Tick(timerSender, timerArgs));
            // AutoReset keeps the timer firing every 15 s until it is stopped. It is started only
            // at the end of the constructor, after the bindings are loaded.
            this.reconnectionTimer.AutoReset = true;

            // Searches active Displays
            EDIDWindowsMatcher displaySearch = new EDIDWindowsMatcher();
            // First read of the displays, so the bind tab has something to choose from as soon as
            // the window opens.
            displayInformation = displaySearch.searchDisplays();


            //Display connected active Displays
            this.LBActiveDisplays.ItemsSource = displayInformation;

            // Start-with-Windows is read from the Run key itself, not from settings. Calling the
            // click handler with null sender and args runs the same toggle a click would,
            // including the slide and the saved setting.
            if (registryKey.GetValue("Jalverel.Client_v1.0") != null)
            {
                btnStartWithWindows_Click(null, null);
            }
            // These startup calls each flip their switch. They run only when the saved value is
            // on, so they turn a switch that starts in its off position on, and each one saves the
            // settings again.
            if(settings.getNotifications())
            {
                btnNotifications_Click(null, null);
            }
            // Animation type 0 shows "Off" and 1 shows "Rotate". Any other stored value leaves the
            // split button's content unchanged.
            if(settings.getAnimationType() == 0)
            {
                this.btnSplitButton.Content = "Off";
            }
            else if(settings.getAnimationType() == 1)
            {
                this.btnSplitButton.Content = "Rotate";
            }
            // The tray icon is created before the toggle runs. That also shows the balloon tip and
            // hides the taskbar button straight away.
            if(settings.getMinimizeToTray())
            {
                createNotificationIcon();
                btnMinimizeToTray_Click(null, null);
            }
            // Setting checkUpdates makes the first background-worker completion run UpdateApp. The
            // toggle only brings the switch and setting in line.
            if (settings.getAutoCheckUpdates())
            {
                checkUpdates = true;
                btnAutoCheckUpdates_Click(null, null);
            }


            activeDevicesList = DeviceSerialization.loadDevice();

            EDIDWindowsMatcher edidMatcher = new EDIDWindowsMatcher();

            // Each binding with a serial other than "0" is looked up again by serial. A monitor
            // that now appears under another display name keeps its device, and initialConnect is
            // then called for every binding, with or without a serial.
            if(activeDevicesList.Count != 0)
            {
                for(int i = 0; i < activeDevicesList.Count; i++)
                {
                    if (activeDevicesList[i].serialNumber != "0")
                    {
                        string monitor = edidMatcher.matchSerialToDisplay(activeDevicesList[i].serialNumber);
                        // For example, a binding saved for \\.\DISPLAY1 whose serial now matches
                        // \\.\DISPLAY2 is moved to \\.\DISPLAY2. A null result keeps the saved
                        // name. The change is kept in memory and reaches storage at the next save.
                        if(activeDevicesList[i].monitor != monitor && monitor != null)
                        {
                            activeDevicesList[i].monitor = monitor;
                        }
                    }
                    SearchingUtilities.initialConnect(activeDevicesList[i].deviceName,activeDevicesList[i].deviceId, activeDevicesList[i].monitor, activeDevicesList[i].serialNumber);
                }
            }
            // Both list boxes share one plain List, which raises no change events. Every edit
            // therefore needs Items.Refresh, and the dispatcher tick refreshes both every second.
            this.LBActiveDisplaysMain.ItemsSource = activeDevicesList;
            this.LBActiveDisplaysMain_DeviceTab.ItemsSource = activeDevicesList;


            Console.WriteLine(connectedDevices);

            // The dispatcher timer was started earlier, but its ticks run on this thread, so none
            // can fire before the constructor returns and these handlers are attached.
            initializeBackgroundWorker();

            setupAnimationDropdown();


            // Started last, so the first retry comes 15 s after the saved bindings and initial
            // connections are in place.
            reconnectionTimer.Start();
        }

        /// <summary>
        /// Checks the update feed. If no newer version is found, lblUpdates is shown. Otherwise the
        /// user is asked, and on Yes the update is downloaded and applied, which restarts the
        /// program. It runs once after start when auto-check is on, and whenever the check button
        /// is pressed.
        /// </summary>
        private async Task UpdateApp()
        {
            var mgr = new UpdateManager("https://updates.example/client/download");
            var newVersion = await mgr.CheckForUpdatesAsync();
            // A null result from CheckForUpdatesAsync means no newer version is available.
            if (newVersion == null)
            {
                lblUpdates.Visibility = Visibility.Visible;
                return; // no update available
            }
            else if(MessageBox.Show("An update was found for Jalverel Command Center, would you like to update?","Jalverel Command Center Update", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // download new version
                await mgr.DownloadUpdatesAsync(newVersion);
                // apply updates and restart
                mgr.ApplyUpdatesAndRestart(newVersion);
            }
            
        }

        /// <summary>
        /// Brings the window back after Hide.
        /// </summary>
        private void Icon_Click(object sender, EventArgs e)
        {
            Show();
        }


        /// <summary>
        /// Only paired Bluetooth LE devices whose name contains "Jalverel" are offered. Any id
        /// already bound in activeDevicesList is left out.
        /// </summary>
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // FindAllAsync with the pairing-state selector set to true lists every paired
            // Bluetooth LE device. The result is also stored in the static pairedDevices field.
            pairedDevices = await DeviceInformation.FindAllAsync(Windows.Devices.Bluetooth.BluetoothLEDevice.GetDeviceSelectorFromPairingState(true));

            Console.WriteLine(pairedDevices.Count);

            // The list is cleared before the loop so a repeated search does not offer the same
            // device twice.
            newDevicesList.Clear();

            Console.WriteLine(activeDevicesList.Count);

            for (int i = 0; i < pairedDevices.Count; i++)
            {
                Console.WriteLine(pairedDevices[i].Name);
                // The name test is an ordinary case-sensitive Contains.
                if (pairedDevices[i].Name.Contains("Jalverel"))
                {
                    bool foundActiveDevice = false;
                    for (int j = 0; j < activeDevicesList.Count; j++)
                    {
                        // A paired device counts as bound when any stored binding id contains its
                        // id. Bound devices are kept out of newDevicesList.
                        if (activeDevicesList[j].deviceId.Contains(pairedDevices[i].Id))
                        {
                            foundActiveDevice = true;
                        }
                    }
                    if(!foundActiveDevice)
                    {
                        newDevicesList.Add(pairedDevices[i]);
                    }
                }
            }
            // Each row carries the device name and the last 17 characters of its id.
            // LBNewDevices_SelectionChanged later finds the device again by testing which full id
            // contains that suffix.
            List<NewDevicesListDisplay> newDevicesListDisplay = new List<NewDevicesListDisplay>();

            for (int i = 0; i < newDevicesList.Count; i++)
            {
                newDevicesListDisplay.Add(new NewDevicesListDisplay(newDevicesList[i].Name, newDevicesList[i].Id.Substring((newDevicesList[i].Id.Length - 17))));
            }

            // A new ItemsSource drops the old selection, so a device must be picked again after
            // each search.
            LBNewDevices.ItemsSource = newDevicesListDisplay;

        }

        /// <summary>
        /// Binds the chosen paired device to the chosen display. The display must be chosen first,
        /// then the device, and the display must not already be bound. The serial of the display is
        /// read from its EDID, a manager is created and connected, and the binding is recorded and
        /// saved.
        /// </summary>
        private async void btnConnectND_Clicked(object sender, RoutedEventArgs e)
        {

            // Checks if display is selected
            if(LBActiveDisplays.SelectedItem != null)
            {
                // Choosing a display here also sets selectedMonitor, so the rotation buttons act
                // on this display afterwards, even if a later check stops the bind.
                EDIDInformation displaySelected = (EDIDInformation)LBActiveDisplays.SelectedItem;
                selectedMonitor = displaySelected.displayName;
            }
            else
            {
                TBBindSelectionWarning.Visibility = Visibility.Visible;
                return;
            }


            // Checks if new paired device is selected
            if (LBNewDevices.SelectedItem == null)
            {
                TBBindSelectionWarning.Visibility = Visibility.Visible;
                return;
            }

           
            // Only one binding is allowed per monitor. A second device for the same display is
            // refused with TBBindWarning, and nothing is saved.
            for(int i = 0; i < activeDevicesList.Count; i++)
            {
                if (selectedMonitor == activeDevicesList[i].monitor)
                {
                    TBBindWarning.Visibility = Visibility.Visible;
                    return;
                }
            }


            EDIDWindowsMatcher edidMatcher = new EDIDWindowsMatcher();
            // The serial lets the constructor and checkDeviceBindings find this display again if
            // its display name changes.
            string serialNumber = edidMatcher.matchDisplayToSerial(selectedMonitor);

            Console.WriteLine("serial number: " +  serialNumber);

            // selectedDeviceIndex maps the list-box row to the device in newDevicesList. The id
            // passed here is the same one used for Connect.
            DeviceManager deviceManager = new DeviceManager(selectedMonitor, newDevicesList[selectedDeviceIndex].Id, serialNumber);

            // Only a successful Connect adds the manager to connectedDevices. The binding below is
            // recorded and saved either way, shown as connected only with a live manager, and the
            // reconnection timer retries bound devices that are not live.
            if (await deviceManager.Connect(newDevicesList[selectedDeviceIndex].Id))
            {
                // Adds connected device to memory
                connectedDevices.Add(deviceManager);

                
            }

            // Adds to information to active device list
            activeDevices activeDevice = new activeDevices(newDevicesList[selectedDeviceIndex].Name,
                newDevicesList[selectedDeviceIndex].Id, 0, selectedMonitor, 0, true, serialNumber);

            // This is true only when the manager was added to connectedDevices above.
            activeDevice.connected = connectedDevices.Contains(deviceManager);

            activeDevicesList.Add(activeDevice);

            // Updates UI
            LBActiveDisplaysMain.Items.Refresh();

            // Saves currently bound devices
            DeviceSerialization.saveDevice(activeDevicesList);

            TBBindWarning.Visibility = Visibility.Hidden;

            new NotificationManager("Device Connected", "Display " + activeDevice.monitor + " is now managed");

            TBBindSelectionWarning.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Finds the newDevicesList entry whose id contains the suffix shown in the chosen row. If
        /// several match, the last one wins, and with no match the previous index is kept.
        /// </summary>
        private void LBNewDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(LBNewDevices.SelectedItem != null)
            {
                NewDevicesListDisplay listDeviceSelection = (NewDevicesListDisplay)LBNewDevices.SelectedItem;
                for (int i = 0; i < newDevicesList.Count; i++)
                {
                    if (newDevicesList[i].Id.Contains(listDeviceSelection.deviceId))
                    {
                        selectedDeviceIndex = i;
                    }
                }
                Console.WriteLine(newDevicesList[selectedDeviceIndex].Id);
            }
        }

        /// <summary>
        /// Finds the manager for the chosen binding, detaches its value handler, stops its own
        /// reconnection timer and releases its Bluetooth device. Both the manager and the binding
        /// stay in their lists. Because checkDeviceConnections skips devices that have a manager,
        /// the device stays disconnected until btnConnectActive_Click is used.
        /// </summary>
        private async void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            if(LBActiveDisplaysMain_DeviceTab.SelectedItem == null)
            {
                TBConnectWarning.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                TBConnectWarning.Visibility = Visibility.Hidden;
            }

            // Needed in case a device is not currently connected
            if (LBActiveDisplaysMain_DeviceTab.SelectedItem != null)
            {
                activeDevices deviceSelected = (activeDevices)LBActiveDisplaysMain_DeviceTab.SelectedItem;
                for (int i = 0; i < connectedDevices.Count; i++)
                {
                    if (deviceSelected.deviceId == connectedDevices[i].getDeviceId())
                    {
                        connectedDevices[i].RemoveValueChangedHandlerConnection();
                        connectedDevices[i].stopReconnectionTimer();
                        await connectedDevices[i].ClearBluetoothLEDeviceAsync();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only the monitor buttons' borders change here. selectedMonitor is left as it was, so the
        /// rotation buttons still act on the monitor last chosen by a monitor button or by binding.
        /// </summary>
        private void LBActiveDisplaysMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Choose last character, extract monitor index
            if (LBActiveDisplaysMain.SelectedItem != null)
            {
                // The monitor index is the last character of the selected binding's monitor. For
                // example "\\.\DISPLAY2" gives "2". Only "1" to "3" are handled; any other ending
                // changes no border.
                string monitor = ((activeDevices)LBActiveDisplaysMain.SelectedItem).monitor;
                string monitorIndex = monitor.Substring(monitor.Length-1);
                if(monitorIndex == "1")
                {
                    this.btnMonitor1.BorderThickness = new Thickness(3,3,3,3);
                    this.btnMonitor1.BorderBrush = new SolidColorBrush(Colors.DarkSlateBlue);
                    this.btnMonitor3.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    this.btnMonitor2.BorderBrush = new SolidColorBrush(Colors.Transparent);
                }
                else if (monitorIndex == "2")
                {
                    this.btnMonitor2.BorderThickness = new Thickness(3, 3, 3, 3);
                    this.btnMonitor2.BorderBrush = new SolidColorBrush(Colors.DarkSlateBlue);
                    this.btnMonitor1.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    this.btnMonitor3.BorderBrush = new SolidColorBrush(Colors.Transparent);
                }
                else if (monitorIndex == "3")
                {
                    this.btnMonitor3.BorderThickness = new Thickness(3, 3, 3, 3);
                    this.btnMonitor3.BorderBrush = new SolidColorBrush(Colors.DarkSlateBlue);
                    this.btnMonitor1.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    this.btnMonitor2.BorderBrush = new SolidColorBrush(Colors.Transparent);
                }
            }

        }

        /// <summary>
        /// The C# literal "\\\\.\\DISPLAY1" is the text \\.\DISPLAY1, the same as the verbatim
        /// @"\\.\DISPLAY1" used elsewhere, so the comparisons in this class match. Each monitor
        /// button sets this and moves the highlight border to itself.
        /// </summary>
        private void btnMonitor1_Click(object sender, RoutedEventArgs e)
        {
            selectedMonitor = "\\\\.\\DISPLAY1";
            this.btnMonitor1.BorderThickness = new Thickness(3, 3, 3, 3);
            this.btnMonitor1.BorderBrush = new SolidColorBrush(Colors.DarkSlateBlue);
            this.btnMonitor3.BorderBrush = new SolidColorBrush(Colors.Transparent);
            this.btnMonitor2.BorderBrush = new SolidColorBrush(Colors.Transparent);
        }

        private void btnMonitor2_Click(object sender, RoutedEventArgs e)
        {
            selectedMonitor = "\\\\.\\DISPLAY2";
            this.btnMonitor2.BorderThickness = new Thickness(3, 3, 3, 3);
            this.btnMonitor2.BorderBrush = new SolidColorBrush(Colors.DarkSlateBlue);
            this.btnMonitor3.BorderBrush = new SolidColorBrush(Colors.Transparent);
            this.btnMonitor1.BorderBrush = new SolidColorBrush(Colors.Transparent);
        }
        private void btnMonitor3_Click(object sender, RoutedEventArgs e)
        {
            selectedMonitor = "\\\\.\\DISPLAY3";
            this.btnMonitor3.BorderThickness = new Thickness(3, 3, 3, 3);
            this.btnMonitor3.BorderBrush = new SolidColorBrush(Colors.DarkSlateBlue);
            this.btnMonitor1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            this.btnMonitor2.BorderBrush = new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>
        /// Landscape is 0 degrees. App.launchAnimation is started first, the rotation follows 550
        /// ms later, and the button icon then turns back to 0 with BW.
        /// </summary>
        private async void btnLandscape_Click(object sender, RoutedEventArgs e)
        {

            if(selectedMonitor == "")
            {
                lblMainWarning.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                lblMainWarning.Visibility = Visibility.Hidden;
            }

            // Arguments (1, 0) are passed for landscape, and btnPortrait_Click passes (0, 1).
            App.launchAnimation(1, 0,selectedMonitor);

            await Task.Delay(550);

            Display.Rotate(selectedMonitor, Display.Orientations.DEGREES_CW_0);
            btnMonitorAnimations("BW", selectedMonitor);

            return;
        }

        /// <summary>
        /// Portrait is 270 degrees clockwise. It follows the same order as landscape (animation,
        /// 550 ms wait, rotation), and the icon turns to 90 with FW.
        /// </summary>
        private async void btnPortrait_Click(object sender, RoutedEventArgs e)
        {
            if (selectedMonitor == "")
            {
                lblMainWarning.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                lblMainWarning.Visibility = Visibility.Hidden;
            }

            App.launchAnimation(0, 1, selectedMonitor);
            
            await Task.Delay(550);
            Display.Rotate(selectedMonitor, Display.Orientations.DEGREES_CW_270);
            btnMonitorAnimations("FW", selectedMonitor);
            return;
            

        }

        /// <summary>
        /// Flipped landscape is 180 degrees clockwise. There is no launch animation and no delay,
        /// and the icon turns to landscape with BW.
        /// </summary>
        private void btnLandscapeFlipped_Click(object sender, RoutedEventArgs e)
        {
            if (selectedMonitor == "")
            {
                lblMainWarning.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                lblMainWarning.Visibility = Visibility.Hidden;
            }
            Display.Rotate(selectedMonitor, Display.Orientations.DEGREES_CW_180);
            btnMonitorAnimations("BW", selectedMonitor);
        }

        /// <summary>
        /// Flipped portrait is 90 degrees clockwise. There is no launch animation and no delay, and
        /// the icon turns to portrait with FW.
        /// </summary>
        private void btnPortraitFlipped_Click(object sender, RoutedEventArgs e)
        {
            if (selectedMonitor == "")
            {
                lblMainWarning.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                lblMainWarning.Visibility = Visibility.Hidden;
            }
            Display.Rotate(selectedMonitor, Display.Orientations.DEGREES_CW_90);
            btnMonitorAnimations("FW", selectedMonitor);
        }

        /// <summary>
        /// Rotates every bound monitor to its stored position. The codes match the buttons: 0 is
        /// landscape (0 degrees), 1 is portrait (270), 2 is flipped landscape (180) and 3 is
        /// flipped portrait (90). Any other code leaves that monitor as it is.
        /// </summary>
        private void btnSync_Click(object sender, RoutedEventArgs e)
        {
            for(int i = 0; i < activeDevicesList.Count; i++)
            {
                if (activeDevicesList[i].monitorPosition == 0)
                {
                    Display.Rotate(activeDevicesList[i].monitor, Display.Orientations.DEGREES_CW_0);
                }
                else if(activeDevicesList[i].monitorPosition == 1)
                {
                    Display.Rotate(activeDevicesList[i].monitor, Display.Orientations.DEGREES_CW_270);
                }
                else if (activeDevicesList[i].monitorPosition == 2)
                {
                    Display.Rotate(activeDevicesList[i].monitor, Display.Orientations.DEGREES_CW_180);
                }
                else if (activeDevicesList[i].monitorPosition == 3)
                {
                    Display.Rotate(activeDevicesList[i].monitor, Display.Orientations.DEGREES_CW_90);
                }
            }
        }

        /// <summary>
        /// Removes the chosen binding completely. Every manager with the same id is torn down and
        /// removed, then the first binding with that id is removed and the remaining bindings are
        /// saved. The list boxes show the change at the next dispatcher tick.
        /// </summary>
        private async void btnForget_Click(object sender, RoutedEventArgs e)
        {
            if (LBActiveDisplaysMain_DeviceTab.SelectedItem == null)
            {
                TBConnectWarning.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                TBConnectWarning.Visibility = Visibility.Hidden;
            }
            //Check if in connectedDevices list for removal there as well
            // Needed in case a device is not currently connected
            if (LBActiveDisplaysMain_DeviceTab.SelectedItem != null)
            {
                activeDevices deviceRemoval = (activeDevices)LBActiveDisplaysMain_DeviceTab.SelectedItem;

                for (int i = 0; i < activeDevicesList.Count; i++)
                {
                    if (activeDevicesList[i].deviceId == deviceRemoval.deviceId)
                    {
                        for(int j = 0; j < connectedDevices.Count; j++)
                        {
                            if (connectedDevices[j].getDeviceId() == deviceRemoval.deviceId)
                            {
                                connectedDevices[j].RemoveValueChangedHandlerConnection();
                                connectedDevices[j].stopReconnectionTimer();
                                await connectedDevices[j].ClearBluetoothLEDeviceAsync();
                                connectedDevices.Remove(connectedDevices[j]);
                                // The next entry has moved into index j.
                                j--;
                            }
                        }
                        // break is needed because the list has just changed and index i now points
                        // at the next binding.
                        activeDevicesList.Remove(activeDevicesList[i]);
                        DeviceSerialization.saveDevice(activeDevicesList);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reconnects the chosen binding's manager: setInitialConnect(true) comes first, then the
        /// old Bluetooth device is released and Connect runs on the same id. A binding without a
        /// manager in connectedDevices, such as one whose first connection failed, is left to the
        /// reconnection timer.
        /// </summary>
        private async void btnConnectActive_Click(object sender, RoutedEventArgs e)
        {
            if (LBActiveDisplaysMain_DeviceTab.SelectedItem == null)
            {
                TBConnectWarning.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                TBConnectWarning.Visibility = Visibility.Hidden;
            }

            activeDevices deviceReconnect = (activeDevices)LBActiveDisplaysMain_DeviceTab.SelectedItem;


            for (int i = 0; i < connectedDevices.Count; i++)
            {
                if (deviceReconnect.deviceId == connectedDevices[i].getDeviceId())
                {
                    connectedDevices[i].setInitialConnect(true);
                    await connectedDevices[i].ClearBluetoothLEDeviceAsync();
                    await connectedDevices[i].Connect(connectedDevices[i].getDeviceId());

                    
                    new NotificationManager("Device Reconnected", "Display " + deviceReconnect.monitor + " is now managed");
                    break;
                }
            }
        }

        /// <summary>
        /// Toggles start-with-Windows. A slider value of 10 means on. The slider is moved step by
        /// step to the other end, then the colour, label, setting and Run-key value follow, and the
        /// settings are saved.
        /// </summary>
        private async void btnStartWithWindows_Click(object sender, RoutedEventArgs e)
        {
            // The step grows by 0.1 on each pass, so the thumb speeds up: after four passes it has
            // moved 0.1 + 0.2 + 0.3 + 0.4 = 1.0. Each pass awaits Task.Delay(1), which lets the UI
            // draw between moves, and the loop ends only when the value reads exactly 0.
            double sliderStep = .1;

            if (sliderStartWithWindows.Value == 10)
            {
                while (sliderStartWithWindows.Value != 0)
                {
                    this.sliderStartWithWindows.Value -= sliderStep;
                    sliderStep += .1;
                    await Task.Delay(1);
                }
                this.btnStartWithWindows.Background = new SolidColorBrush(Color.FromRgb(45, 45, 48));
                this.lblOnStartupStatus.Text = "Off";

                settings.setStartWithWindows(false);
                // The false argument means a missing value raises no error, so turning the switch
                // off is harmless when no Run entry exists.
                registryKey.DeleteValue("Jalverel.Client_v1.0", false);
            }
            else
            {
                while (sliderStartWithWindows.Value != 10)
                {
                    this.sliderStartWithWindows.Value += sliderStep;
                    sliderStep += .1;
                    await Task.Delay(1);
                }
                this.btnStartWithWindows.Background = Brushes.DarkSlateBlue;
                this.lblOnStartupStatus.Text = "On";

                settings.setStartWithWindows(true);
                // A value under the current user's Run key makes Windows start the program at
                // sign-in, using the executable path stored here.
                registryKey.SetValue("Jalverel.Client_v1.0", System.Windows.Forms.Application.ExecutablePath);
            }
            settings.saveSettings();
        }

        /// <summary>
        /// Animation type 0 is Off, matching the constructor's mapping. The menu item is wired in
        /// setupAnimationDropdown.
        /// </summary>
        private void Off_Click(object sender, RoutedEventArgs e)
        {
            this.btnSplitButton.Content = "Off";
            settings.setAnimationType(0);
            settings.saveSettings();
        }

        /// <summary>
        /// Animation type 1 is Rotate, matching the constructor's mapping.
        /// </summary>
        private void Rotate_Click(object sender, RoutedEventArgs e)
        {
            this.btnSplitButton.Content = "Rotate";
            settings.setAnimationType(1);
            settings.saveSettings();
        }

        /// <summary>
        /// Same slide-and-save toggle as btnStartWithWindows_Click, for the notification setting
        /// only; no registry value is involved.
        /// </summary>
        private async void btnNotifications_Click(object sender, RoutedEventArgs e)
        {
            double sliderStep = .1;

            if (this.sliderNotifications.Value == 10)
            {
                while (sliderNotifications.Value != 0)
                {
                    this.sliderNotifications.Value -= sliderStep;
                    sliderStep += .1;
                    await Task.Delay(1);
                }
                this.btnNotifications.Background = new SolidColorBrush(Color.FromRgb(45, 45, 48));
                this.lblNotificationStatus.Text = "Off";

                settings.setNotifications(false);

            }
            else
            {
                while (sliderNotifications.Value != 10)
                {
                    this.sliderNotifications.Value += sliderStep;
                    sliderStep += .1;
                    await Task.Delay(1);
                }
                this.btnNotifications.Background = Brushes.DarkSlateBlue;
                this.lblNotificationStatus.Text = "On";

                settings.setNotifications(true);
            }
            settings.saveSettings();
        }

        /// <summary>
        /// Same toggle, for minimize-to-tray. Only the setting changes here. The tray icon itself
        /// is created when the window is later minimized or closed.
        /// </summary>
        private async void btnMinimizeToTray_Click(object sender, RoutedEventArgs e)
        {
            double sliderStep = .1;

            if (this.sliderMinimizeToTray.Value == 10)
            {
                while (sliderMinimizeToTray.Value != 0)
                {
                    this.sliderMinimizeToTray.Value -= sliderStep;
                    sliderStep += .1;
                    await Task.Delay(1);
                }
                this.btnMinimizeToTray.Background = new SolidColorBrush(Color.FromRgb(45, 45, 48));
                this.lblMinimizeToTrayStatus.Text = "Off";

                settings.setMinimizeToTray(false);

            }
            else
            {
                while (sliderMinimizeToTray.Value != 10)
                {
                    this.sliderMinimizeToTray.Value += sliderStep;
                    sliderStep += .1;
                    await Task.Delay(1);
                }
                this.btnMinimizeToTray.Background = Brushes.DarkSlateBlue;
                this.lblMinimizeToTrayStatus.Text = "On";

                settings.setMinimizeToTray(true);
            }
            settings.saveSettings();
        }

        /// <summary>
        /// Same toggle, for the auto update check. Turning it on does not check now; the
        /// constructor reads the setting at the next start.
        /// </summary>
        private async void btnAutoCheckUpdates_Click(object sender, RoutedEventArgs e)
        {
            double sliderStep = .1;

            if (this.sliderAutoCheckUpdate.Value == 10)
            {
                while (sliderAutoCheckUpdate.Value != 0)
                {
                    this.sliderAutoCheckUpdate.Value -= sliderStep;
                    sliderStep += .1;
                    await Task.Delay(1);
                }
                this.btnAutoCheckUpdate.Background = new SolidColorBrush(Color.FromRgb(45, 45, 48));
                this.lblAutoCheckUpdateStatus.Text = "Off";

                settings.setAutoCheckUpdates(false);

            }
            else
            {
                while (sliderAutoCheckUpdate.Value != 10)
                {
                    this.sliderAutoCheckUpdate.Value += sliderStep;
                    sliderStep += .1;
                    await Task.Delay(1);
                }
                this.btnAutoCheckUpdate.Background = Brushes.DarkSlateBlue;
                this.lblAutoCheckUpdateStatus.Text = "On";

                settings.setAutoCheckUpdates(true);
            }
            settings.saveSettings();
        }

        /// <summary>
        /// Saves the settings whenever the window closes, including a close caused by
        /// Application.Current.Shutdown.
        /// </summary>
        private void MainWindow1_Closing(object sender, CancelEventArgs e)
        {
            settings.saveSettings();
        }

        private void MainWindow1_StateChanged(object sender, EventArgs e)
        {
            // With minimize-to-tray on, minimizing also sets up the tray icon and hides the
            // taskbar button. The window itself stays minimized, not hidden.
            if (this.WindowState == WindowState.Minimized && settings.getMinimizeToTray())
            {
                createNotificationIcon();
            }
        }

        /// <summary>
        /// Restores the window from the tray. It is shown again after a Hide, put back in the
        /// taskbar and returned to the Normal state.
        /// </summary>
        private void NotifyIcon_Click(object sender, EventArgs e)
        {
            this.Show();
            this.ShowInTaskbar = true;
            this.WindowState = WindowState.Normal;
            this.BringIntoView();
        }

        private void btnCloseWindow_Click(object sender, RoutedEventArgs e)
        {
            if (settings.getMinimizeToTray())
            {
                // The tray icon is the way back, and is made here too when the setting was turned
                // on since the start.
                createNotificationIcon();
                this.Hide();
            }
            else
            {
                // With minimize-to-tray off, closing the window ends the whole application.
                Application.Current.Shutdown();
            }


        }

        /// <summary>
        /// The grid and border fill the window, maximized or restored. The rounded corners are
        /// removed while maximized and come back on restore.
        /// </summary>
        private void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
            }
            else
            {
                this.WindowState = WindowState.Maximized;
            }
            // NaN is WPF's Auto size, so the grid and border follow the window's size in both
            // states instead of keeping fixed sizes.
            windowGrid.Height = double.NaN;
            windowGrid.Width = double.NaN;

            windowBorder.Height = double.NaN;
            windowBorder.Width = double.NaN;
            windowBorder.CornerRadius = WindowState == WindowState.Maximized ? new CornerRadius(0, 0, 0, 0) : new CornerRadius(10, 10, 10, 10);
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so other buttons are ignored.
            if(e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void border_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The tray icon is disposed before shutting down, so it does not remain in the notification
        /// area. Shutdown ends the program even while hidden animation windows remain, and still
        /// raises Closing, so the settings are saved.
        /// </summary>
        private async void btnExitProgram_Click(object sender, RoutedEventArgs e)
        {
            notifyIcon.Dispose();
            // The 100 ms pause comes between removing the tray icon and shutting down.
            await Task.Delay(100);

            Application.Current.Shutdown();
        }

        /// <summary>
        /// Runs once a second on the UI thread. It starts the worker if it is idle, refreshes both
        /// device lists so edits to the plain List show, and redraws the battery rings.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Updates active devices display in the "Display" tab
            if (!this.backgroundWorker.IsBusy)
            {
                // Start the asynchronous operation.
                this.backgroundWorker.RunWorkerAsync();
            }


            // Updates active devices display in the "Device" tab
            this.LBActiveDisplaysMain.Items.Refresh();

            this.LBActiveDisplaysMain_DeviceTab.Items.Refresh();

            this.updateBatteryUI();

            Console.WriteLine("Connected Devices Count: " + connectedDevices.Count.ToString());
        }

        /// <summary>
        /// Attached once from the constructor. RunWorkerCompleted is raised on the thread that
        /// started the worker, here the UI thread, so the completion handler may touch controls.
        /// </summary>
        private void initializeBackgroundWorker()
        {
            backgroundWorker.DoWork += backgroundWorkerDoWork;
            backgroundWorker.RunWorkerCompleted += backgroundWorkerRunWorkerCompleted;
        }

        /// <summary>
        /// Removes an entry when it has the same device id as the entry just before it. Only
        /// neighbours are compared; for example ids [A, A, B] become [A, B].
        /// </summary>
        private void cleanConnectedDevicesList(BackgroundWorker worker, DoWorkEventArgs e)
        {
            for (int i = 0; i < connectedDevices.Count - 1; i++)
            {
                if (connectedDevices[i].getDeviceId() == connectedDevices[i + 1].getDeviceId())
                {
                    connectedDevices.RemoveAt(i + 1);
                }
            }
        }
        /// <summary>
        /// Shows each manager's power level on the ring for its display, then dims the rings of
        /// bindings that are not connected.
        /// </summary>
        private void updateBatteryUI()
        {
            // Only managers subscribed for notifications update a ring; the others leave it
            // showing its last value. The ring is chosen by the manager's display number, 1 to 3,
            // and other displays are ignored.
            for (int i = 0; i < connectedDevices.Count; i++)
            {
                if(connectedDevices[i].getSubscribedForNotifications())
                {
                    // Power level codes map to rings as follows: 0 is 100% green, 1 is 75% yellow,
                    // 2 is 50% orange, 3 is 25% red, 4 is 0 with "Low Power" in red, and 5 is 0
                    // with "Recharge" in red. Any other code changes nothing.
                    if (connectedDevices[i].getPowerLevel() == 0)
                    {
                        if(connectedDevices[i].getDisplayNumber() == "\\\\.\\DISPLAY1")
                        {    
                            this.ProgressBarCircleDevice1.Value = 100;
                            this.ProgressBarCircleDevice1.Text = "100%";
                            this.ProgressBarCircleDevice1.Foreground = System.Windows.Media.Brushes.Green;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == "\\\\.\\DISPLAY2")
                        {
                            this.ProgressBarCircleDevice2.Value = 100;
                            this.ProgressBarCircleDevice2.Text = "100%";
                            this.ProgressBarCircleDevice2.Foreground = System.Windows.Media.Brushes.Green;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == "\\\\.\\DISPLAY3")
                        {
                            this.ProgressBarCircleDevice3.Value = 100;
                            this.ProgressBarCircleDevice3.Text = "100%";
                            this.ProgressBarCircleDevice3.Foreground = System.Windows.Media.Brushes.Green;
                        }
                    }
                    else if(connectedDevices[i].getPowerLevel() == 1)
                    {
                        if (connectedDevices[i].getDisplayNumber() == "\\\\.\\DISPLAY1")
                        {
                            this.ProgressBarCircleDevice1.Value = 75;
                            this.ProgressBarCircleDevice1.Text = "75%";
                            this.ProgressBarCircleDevice1.Foreground = System.Windows.Media.Brushes.Yellow;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == "\\\\.\\DISPLAY2")
                        {
                            this.ProgressBarCircleDevice2.Value = 75;
                            this.ProgressBarCircleDevice2.Text = "75%";
                            this.ProgressBarCircleDevice2.Foreground = System.Windows.Media.Brushes.Yellow;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == "\\\\.\\DISPLAY3")
                        {
                            this.ProgressBarCircleDevice3.Value = 75;
                            this.ProgressBarCircleDevice3.Text = "75%";
                            this.ProgressBarCircleDevice3.Foreground = System.Windows.Media.Brushes.Yellow;
                        }
                    }
                    else if (connectedDevices[i].getPowerLevel() == 2)
                    {
                        if (connectedDevices[i].getDisplayNumber() == "\\\\.\\DISPLAY1")
                        {
                            this.ProgressBarCircleDevice1.Value = 50;
                            this.ProgressBarCircleDevice1.Text = "50%";
                            this.ProgressBarCircleDevice1.Foreground = System.Windows.Media.Brushes.Orange;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == "\\\\.\\DISPLAY2")
                        {
                            this.ProgressBarCircleDevice2.Value = 50;
                            this.ProgressBarCircleDevice2.Text = "50%";
                            this.ProgressBarCircleDevice2.Foreground = System.Windows.Media.Brushes.Orange;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == "\\\\.\\DISPLAY3")
                        {
                            this.ProgressBarCircleDevice3.Value = 50;
                            this.ProgressBarCircleDevice3.Text = "50%";
                            this.ProgressBarCircleDevice3.Foreground = System.Windows.Media.Brushes.Orange;
                        }
                    }
                    else if (connectedDevices[i].getPowerLevel() == 3)
                    {
                        if (connectedDevices[i].getDisplayNumber() == "\\\\.\\DISPLAY1")
                        {
                            this.ProgressBarCircleDevice1.Value = 25;
                            this.ProgressBarCircleDevice1.Text = "25%";
                            this.ProgressBarCircleDevice1.Foreground = System.Windows.Media.Brushes.Red;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == "\\\\.\\DISPLAY2")
                        {
                            this.ProgressBarCircleDevice2.Value = 25;
                            this.ProgressBarCircleDevice2.Text = "25%";
                            this.ProgressBarCircleDevice2.Foreground = System.Windows.Media.Brushes.Red;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == "\\\\.\\DISPLAY3")
                        {
                            this.ProgressBarCircleDevice3.Value = 25;
                            this.ProgressBarCircleDevice3.Text = "25%";
                            this.ProgressBarCircleDevice3.Foreground = System.Windows.Media.Brushes.Red;
                        }
                    }
                    else if (connectedDevices[i].getPowerLevel() == 4)
                    {
                        if (connectedDevices[i].getDisplayNumber() == "\\\\.\\DISPLAY1")
                        {
                            this.ProgressBarCircleDevice1.Value = 0;
                            this.ProgressBarCircleDevice1.Text = "Low Power";
                            this.ProgressBarCircleDevice1.Foreground = System.Windows.Media.Brushes.Red;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == "\\\\.\\DISPLAY2")
                        {
                            this.ProgressBarCircleDevice2.Value = 0;
                            this.ProgressBarCircleDevice2.Text = "Low Power";
                            this.ProgressBarCircleDevice2.Foreground = System.Windows.Media.Brushes.Red;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == "\\\\.\\DISPLAY3")
                        {
                            this.ProgressBarCircleDevice3.Value = 0;
                            this.ProgressBarCircleDevice3.Text = "Low Power";
                            this.ProgressBarCircleDevice3.Foreground = System.Windows.Media.Brushes.Red;
                        }
                    }
                    else if (connectedDevices[i].getPowerLevel() == 5)
                    {
                        if (connectedDevices[i].getDisplayNumber() == "\\\\.\\DISPLAY1")
                        {
                            this.ProgressBarCircleDevice1.Value = 0;
                            this.ProgressBarCircleDevice1.Text = "Recharge";
                            this.ProgressBarCircleDevice1.Foreground = System.Windows.Media.Brushes.Red;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == "\\\\.\\DISPLAY2")
                        {
                            this.ProgressBarCircleDevice2.Value = 0;
                            this.ProgressBarCircleDevice2.Text = "Recharge";
                            this.ProgressBarCircleDevice2.Foreground = System.Windows.Media.Brushes.Red;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == "\\\\.\\DISPLAY3")
                        {
                            this.ProgressBarCircleDevice3.Value = 0;
                            this.ProgressBarCircleDevice3.Text = "Recharge";
                            this.ProgressBarCircleDevice3.Foreground = System.Windows.Media.Brushes.Red;
                        }
                    }
                }
            }
            // A binding marked not connected disables its display's ring and drops its opacity to
            // 0.25. A connected binding restores it to 1.0. The state comes from the flag
            // reconnectionTimer_Tick copies.
            for(int i = 0; i < activeDevicesList.Count; i++)
            {
                if (!activeDevicesList[i].connected)
                {
                    if(activeDevicesList[i].monitor == "\\\\.\\DISPLAY1")
                    {
                        this.ProgressBarCircleDevice1.IsEnabled = false;
                        this.ProgressBarCircleDevice1.Opacity = 0.25;
                    }
                    else if (activeDevicesList[i].monitor == "\\\\.\\DISPLAY2")
                    {
                        this.ProgressBarCircleDevice2.IsEnabled = false;
                        this.ProgressBarCircleDevice2.Opacity = 0.25;
                    }
                    else if (activeDevicesList[i].monitor == "\\\\.\\DISPLAY3")
                    {
                        this.ProgressBarCircleDevice3.IsEnabled = false;
                        this.ProgressBarCircleDevice3.Opacity = 0.25;
                    }
                }
                else if (activeDevicesList[i].connected)
                {
                    if (activeDevicesList[i].monitor == "\\\\.\\DISPLAY1")
                    {
                        this.ProgressBarCircleDevice1.IsEnabled = true;
                        this.ProgressBarCircleDevice1.Opacity = 1.0;
                    }
                    else if (activeDevicesList[i].monitor == "\\\\.\\DISPLAY2")
                    {
                        this.ProgressBarCircleDevice2.IsEnabled = true;
                        this.ProgressBarCircleDevice2.Opacity = 1.0;
                    }
                    else if (activeDevicesList[i].monitor == "\\\\.\\DISPLAY3")
                    {
                        this.ProgressBarCircleDevice3.IsEnabled = true;
                        this.ProgressBarCircleDevice3.Opacity = 1.0;
                    }
                }
            }
            

        }

        /// <summary>
        /// Runs on a thread-pool thread. The duplicate cleanup is sent to the UI thread, and only
        /// the WMI count runs here, which keeps that query from blocking the window.
        /// </summary>
        private void backgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // The list is changed on the UI thread, which also reads it on every tick.
            Dispatcher.Invoke(() => cleanConnectedDevicesList(worker, e));

            // The result goes into a field because the completion handler, running after DoWork
            // ends, applies it to the controls.
            this.numberOfMonitors = checkNumberOfMonitors(worker, e);
        }

        /// <summary>
        /// Runs on the UI thread after each worker pass. It plays animations for flagged
        /// orientation changes, applies a changed monitor count and runs the one-shot update check.
        /// </summary>
        private async void backgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            for(int i = 0; i < connectedDevices.Count; i++)
            {
                // syncMonitorAnimations handles every display flag at once and clears the ones it
                // plays, so a second changed manager in the same pass finds nothing left to play.
                if (connectedDevices[i].getMonitorStateChanged())
                {
                    syncMonitorAnimations();
                    connectedDevices[i].setMonitorStateChanged(false);
                }

            }

            // The buttons and label are touched only when the count differs from the last one
            // applied.
            if (this.numberOfMonitors != this.numberOfMonitorsPrime)
            {
                this.syncMonitorInformation(this.numberOfMonitors);
            }

            if (checkUpdates)
            {
                // The flag is cleared before the await, so a later completion during the update
                // dialog cannot start a second check.
                checkUpdates = false;
                await UpdateApp();
            }
                
        }

        /// <summary>
        /// Sets the position code of every binding on the given display. int.Parse throws on text
        /// that is not a number. The codes 0 to 3 are the ones btnSync_Click and
        /// syncMonitorAnimations read, and the change is not saved here.
        /// </summary>
        public static void setActiveDevicesListMonitorPosition(string position, string displayNumber)
        {
            for(int i = 0; i < activeDevicesList.Count; i++)
            {
                if (activeDevicesList[i].monitor == displayNumber)
                {
                    activeDevicesList[i].monitorPosition = int.Parse(position);
                }
            }
        }


        /// <summary>
        /// Looks for a binding whose device is both disconnected and paired and has no manager yet,
        /// then tries to connect it. Each break leaves only its innermost loop, so scanning goes on
        /// and the last match found is the one used; at most one device is reconnected per call.
        /// </summary>
        private async Task checkDeviceConnections(DeviceInformationCollection listConnected, DeviceInformationCollection listDisconnected, DeviceInformationCollection listPaired)
        {
            bool reconnect = false;
            string deviceId = "";
            string monitor = "";
            string serialNumber = "";

            Console.WriteLine("Checking Serialized Connections");

            Console.WriteLine(connectedDevices.Count);

            for ( int i = 0; i < listDisconnected.Count; i++)
            {
                for (int j = 0; j < listPaired.Count; j++)
                {
                    for (int k = 0; k < activeDevicesList.Count; k++)
                    {
                        // With no managers at all, no "already held" test is needed, so both
                        // branches select the same bindings.
                        if(connectedDevices.Count == 0)
                        {
                            if (listDisconnected[i].Id == listPaired[j].Id &&
                                    listPaired[j].Id == activeDevicesList[k].deviceId)
                            {

                                Console.WriteLine("Disconnected and Bound Device Found - ID: " + activeDevicesList[k].deviceId);
                                reconnect = true;
                                deviceId = activeDevicesList[k].deviceId;
                                monitor = activeDevicesList[k].monitor;
                                serialNumber = activeDevicesList[k].serialNumber;
                                break;
                            }
                        }
                        else
                        {
                            // A device that any manager holds is left to that manager, even one
                            // the user disconnected.
                            for (int n = 0; n < connectedDevices.Count; n++)
                            {
                                if (listDisconnected[i].Id == listPaired[j].Id &&
                                    listPaired[j].Id == activeDevicesList[k].deviceId &&
                                    !connectedDevices.Exists(device => device.getDeviceId() == activeDevicesList[k].deviceId))
                                {

                                    Console.WriteLine("Disconnected and Bound Device Found - ID: " + activeDevicesList[k].deviceId);
                                    reconnect = true;
                                    deviceId = activeDevicesList[k].deviceId;
                                    monitor = activeDevicesList[k].monitor;
                                    serialNumber = activeDevicesList[k].serialNumber;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Only a successful Connect adds the new manager. A failure leaves the binding without
            // one, and the next 15 s tick tries again.
            if(reconnect)
            {
                Console.WriteLine("Attempting Device Reconnection");
                DeviceManager reconnectedDevice = new DeviceManager(monitor, deviceId, serialNumber);
                if (await reconnectedDevice.Connect(deviceId))
                {
                    connectedDevices.Add(reconnectedDevice);
                }

            }

        }

        /// <summary>
        /// Re-finds each manager's display by its serial and updates the manager's display number.
        /// This changes which ring and which display the manager is tied to, but not the binding's
        /// monitor in activeDevicesList.
        /// </summary>
        private void checkDeviceBindings()
        {
            EDIDWindowsMatcher edidMatcher = new EDIDWindowsMatcher();
            if (connectedDevices.Count != 0)
            {
                for (int i = 0; i < connectedDevices.Count; i++)
                {
                    if (connectedDevices[i].serialNumber != "0")
                    {
                        string monitor = edidMatcher.matchSerialToDisplay(connectedDevices[i].serialNumber);
                        // A null result keeps the display, as at startup: a display that was not
                        // found does not erase the binding.
                        if (connectedDevices[i].displayNumber != monitor && monitor != null)
                        {
                            connectedDevices[i].displayNumber = monitor;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Result of the last search for paired devices, set and read only in btnSearch_Click.
        /// </summary>
        private static DeviceInformationCollection pairedDevices = null;

        /// <summary>
        /// Runs on the UI thread every 15 s. It copies each manager's subscription state into its
        /// binding's connected flag, which updateBatteryUI uses to dim rings. A binding without a
        /// manager keeps whatever flag it had.
        /// </summary>
        private async void reconnectionTimer_Tick(object sender, System.EventArgs e)
        {
            // Update connection status of active devices
            Console.WriteLine("Firing Connection Timer");
            for (int i = 0; i < activeDevicesList.Count; i++)
            {
                for (int j = 0; j < connectedDevices.Count; j++)
                {
                    if (activeDevicesList[i].deviceId == connectedDevices[j].getDeviceId())
                    {
                        activeDevicesList[i].connected = connectedDevices[j].getSubscribedForNotifications();
                    }
                }
            }


            // Checks if the number of connected devices is less than number of active devices
            if (connectedDevices.Count < activeDevicesList.Count)
            {
                Console.WriteLine("Firing Connection Timer");
                // Looks for any active devices with given Jalverel identification
                DeviceInformationCollection listConnected = await DeviceInformation.FindAllAsync(Windows.Devices.Bluetooth.BluetoothLEDevice.GetDeviceSelectorFromConnectionStatus(Windows.Devices.Bluetooth.BluetoothConnectionStatus.Connected));

                DeviceInformationCollection listDisconnected = await DeviceInformation.FindAllAsync(Windows.Devices.Bluetooth.BluetoothLEDevice.GetDeviceSelectorFromConnectionStatus(Windows.Devices.Bluetooth.BluetoothConnectionStatus.Disconnected));

                DeviceInformationCollection listPaired = await DeviceInformation.FindAllAsync(Windows.Devices.Bluetooth.BluetoothLEDevice.GetDeviceSelectorFromPairingState(true));

                await checkDeviceConnections(listConnected, listDisconnected, listPaired);
            }
            // Runs on every tick, whether or not a reconnection was attempted.
            checkDeviceBindings();
        }

        /// <summary>
        /// Counts the monitor entities returned by the WMI query. It runs on the worker thread.
        /// </summary>
        private int checkNumberOfMonitors(BackgroundWorker worker, DoWorkEventArgs e)
        {
            // The collection holds WMI resources until it is disposed.
            using (ManagementObjectCollection monitors = this.searcher.Get())
            {
                return monitors.Count;
            }
        }

        /// <summary>
        /// Enables the monitor buttons for the first n displays when n is 1, 2 or 3; for example, 2
        /// enables buttons 1 and 2 and disables 3. Any other count leaves the buttons as they were,
        /// but it still becomes the last applied count.
        /// </summary>
        private void syncMonitorInformation(int numberOfMonitors)
        {
            if (numberOfMonitors == 1)
            {
                btnMonitor3.IsEnabled = false;
                btnMonitor2.IsEnabled = false;
                btnMonitor1.IsEnabled = true;
            }
            else if (numberOfMonitors == 2)
            {
                btnMonitor3.IsEnabled = false;
                btnMonitor1.IsEnabled = true;
                btnMonitor2.IsEnabled = true;
            }
            else if (numberOfMonitors == 3)
            {
                btnMonitor1.IsEnabled = true;
                btnMonitor2.IsEnabled = true;
                btnMonitor3.IsEnabled = true;
            }

            if (numberOfMonitors != this.numberOfMonitorsPrime)
            {
                // For example, a count of 2 shows "Connected Displays: 2".
                lblConnectedDisplays.Content = "Connected Displays: " + numberOfMonitors.ToString();
            }
            

            this.numberOfMonitorsPrime = numberOfMonitors;
        }

        /// <summary>
        /// For each binding on displays 1 to 3 whose orientation flag is set, turns that display's
        /// button to match its position. Codes 1 and 3 (portrait) play FW and codes 0 and 2
        /// (landscape) play BW, and the flag for display n is at index n - 1. A played flag is
        /// cleared, so each change animates once, while a binding with another code leaves its flag
        /// set.
        /// </summary>
        private void syncMonitorAnimations()
        {
            for (int i = 0; i < activeDevicesList.Count; i++)
            {

                if (activeDevicesList[i].monitorPosition == 1 || activeDevicesList[i].monitorPosition == 3)
                {
                    if (orientationChanged[1] == true && activeDevicesList[i].monitor == @"\\.\DISPLAY2")
                    {
                        this.btnMonitorAnimations("FW", @"\\.\DISPLAY2");
                        orientationChanged[1] = false;
                    }
                }
                else if (activeDevicesList[i].monitorPosition == 0 || activeDevicesList[i].monitorPosition == 2)
                {
                    if (orientationChanged[1] == true && activeDevicesList[i].monitor == @"\\.\DISPLAY2")
                    {
                        this.btnMonitorAnimations("BW", @"\\.\DISPLAY2");
                        orientationChanged[1] = false;
                    }
                }

                if (activeDevicesList[i].monitorPosition == 1 || activeDevicesList[i].monitorPosition == 3)
                {
                    if (orientationChanged[0] == true && activeDevicesList[i].monitor == @"\\.\DISPLAY1")
                    {
                        this.btnMonitorAnimations("FW", @"\\.\DISPLAY1");
                        orientationChanged[0] = false;
                    }
                }
                else if (activeDevicesList[i].monitorPosition == 0 || activeDevicesList[i].monitorPosition == 2)
                {
                    if (orientationChanged[0] == true && activeDevicesList[i].monitor == @"\\.\DISPLAY1")
                    {
                        this.btnMonitorAnimations("BW", @"\\.\DISPLAY1");
                        orientationChanged[0] = false;
                    }
                }

                if (activeDevicesList[i].monitorPosition == 1 || activeDevicesList[i].monitorPosition == 3)
                {
                    if (orientationChanged[2] == true && activeDevicesList[i].monitor == @"\\.\DISPLAY3")
                    {
                        this.btnMonitorAnimations("FW", @"\\.\DISPLAY3");
                        orientationChanged[2] = false;
                    }
                }
                else if (activeDevicesList[i].monitorPosition == 0 || activeDevicesList[i].monitorPosition == 2)
                {
                    if (orientationChanged[2] == true && activeDevicesList[i].monitor == @"\\.\DISPLAY3")
                    {
                        this.btnMonitorAnimations("BW", @"\\.\DISPLAY3");
                        orientationChanged[2] = false;
                    }
                }
            }

        }

        /// <summary>
        /// Picks one of the six storyboards stored by the constructor, from "FW" or "BW" and a
        /// display name such as \\.\DISPLAY2. Any other pair does nothing. Begin restarts the
        /// chosen storyboard from its fixed From value.
        /// </summary>
        private void btnMonitorAnimations(string direction, string monitor)
        {
            if(direction == "FW" && monitor == @"\\.\DISPLAY1")
            {
                ((Storyboard)this.Resources["btnMonitor1AnimationFW"]).Begin();
            }
            else if (direction == "BW" && monitor == @"\\.\DISPLAY1")
            {
                ((Storyboard)this.Resources["btnMonitor1AnimationBW"]).Begin();
            }
            else if (direction == "FW" && monitor == @"\\.\DISPLAY2")
            {
                ((Storyboard)this.Resources["btnMonitor2AnimationFW"]).Begin();
            }
            else if (direction == "BW" && monitor == @"\\.\DISPLAY2")
            {
                ((Storyboard)this.Resources["btnMonitor2AnimationBW"]).Begin();
            }
            else if (direction == "FW" && monitor == @"\\.\DISPLAY3")
            {
                ((Storyboard)this.Resources["btnMonitor3AnimationFW"]).Begin();
            }
            else if (direction == "BW" && monitor == @"\\.\DISPLAY3")
            {
                ((Storyboard)this.Resources["btnMonitor3AnimationBW"]).Begin();
            }


        }

        /// <summary>
        /// Builds the split button's dropdown: two menu items whose clicks save animation type 1
        /// (Rotate) or 0 (Off).
        /// </summary>
        private void setupAnimationDropdown()
        {
            StackPanel menuStack = new StackPanel();

            MenuItem rotateAnimation = new MenuItem();
            rotateAnimation.Header = "Rotate";

            MenuItem offAnimation = new MenuItem();
            offAnimation.Header = "Off";

            rotateAnimation.Click += Rotate_Click;
            offAnimation.Click += Off_Click;

            menuStack.Children.Add(rotateAnimation);
            menuStack.Children.Add(offAnimation);
            this.btnSplitButton.DropDownContent = menuStack;
        }

        /// <summary>
        /// Sets up the shared tray icon, shows a balloon tip and takes the window out of the
        /// taskbar. It is called on startup with the tray setting on, on each minimize, and on
        /// close to tray.
        /// </summary>
        private void createNotificationIcon()
        {
            ContextMenuStrip notifyContextMenuStrip = new ContextMenuStrip();
            // The tray menu's Exit item runs the same handler as the window's exit button, which
            // disposes the icon and shuts down.
            notifyContextMenuStrip.Items.Add("Exit", null, (menuSender, menuArgs) => btnExitProgram_Click(null, null));

            notifyIcon.BalloonTipText = "Running in background";
            notifyIcon.Icon = System.Drawing.SystemIcons.Application;

            notifyIcon.BalloonTipTitle = "Jalverel Command Center";

            notifyIcon.Visible = true;
            // The argument is the balloon timeout in milliseconds.
            notifyIcon.ShowBalloonTip(3000);

            // With the taskbar button gone, NotifyIcon_Click and the restore path are the way back
            // to the window.
            this.ShowInTaskbar = false;

            
            // Every minimize comes here: the last menu is disposed and the click handler is taken
            // off first, so the handlers do not pile up.
            notifyIcon.ContextMenuStrip?.Dispose();
            notifyIcon.ContextMenuStrip = notifyContextMenuStrip;
            notifyIcon.Click -= NotifyIcon_Click;
            notifyIcon.Click += NotifyIcon_Click;
            
        }

        /// <summary>
        /// Manual update check. It runs even when auto-check is off.
        /// </summary>
        private async void btnCheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            await UpdateApp();
        }

        /// <summary>
        /// Shows one identification window on each screen for 5 seconds and then closes them all.
        /// The label is the screen's device name with leading backslashes and dots trimmed, so
        /// \\.\DISPLAY2 becomes DISPLAY2.
        /// </summary>
        private async void btnIdentify_Click(object sender, RoutedEventArgs e)
        {
            List<DisplayIdentificationWindow> identifiers = new List<DisplayIdentificationWindow>();
            char[] delimiters = { '\\', '.' };

            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                DisplayIdentificationWindow window = new DisplayIdentificationWindow(screen.DeviceName.TrimStart(delimiters), screen);
                window.Show();
                identifiers.Add(window);

            }

            await Task.Delay(5000);

            for(int j = 0; j < identifiers.Count; j++)
            {
                identifiers[j].Close();
            }
            
        }

        private void btnRefreshDisplayList_Click(object sender, RoutedEventArgs e)
        {
            // The old list is emptied first; it is also the list box's current source.
            displayInformation.Clear();
            EDIDWindowsMatcher displayRefresh = new EDIDWindowsMatcher();
            displayInformation = displayRefresh.searchDisplays();

            // Setting ItemsSource to null before assigning the new list makes the list box rebind
            // and drop the old items.
            this.LBActiveDisplays.ItemsSource = null;
            this.LBActiveDisplays.ItemsSource = displayInformation;
        }
    }
}
