/*
 * Binds paired Bluetooth LE devices, picked by a fixed name substring, to display numbers 1 to 3,
 * saves those bindings, and rotates displays from buttons or from a saved physical position. The
 * constructor builds six button rotation storyboards and restores the toggles from settings and
 * the Run registry key. It then loads the saved bindings into the static activeDevicesList and
 * starts a connection for each one. After that it starts two timers. The one-second idle timer
 * refreshes both lists and the battery circles. It also runs a background worker, which removes
 * adjacent duplicate managers from connectedDevices on the UI thread and counts monitors through
 * WMI. When the worker completes, it replays button animations and enables one monitor button per
 * counted display. The fifteen-second timer copies each manager's subscription state into its
 * binding. When there are fewer managers than bindings, it queries Bluetooth and reconnects one
 * device that has dropped.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Management;
using System.ComponentModel;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using System.Linq.Expressions;
using WinForms = System.Windows.Forms;
using System.Windows.Input;
using Unity;
using Velopack;

namespace Jalverel.Client_v1._0
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Paired devices found by the last search that match the name filter and are not already
        /// bound. It is cleared and refilled on each search, and selectedDeviceIndex points into
        /// it.
        /// </summary>
        private List<DeviceInformation> newDevicesList = new List<DeviceInformation>();
        /// <summary>
        /// Index into newDevicesList, set when the new-devices list selection changes. A new search
        /// does not reset it. The next selection change sets it again.
        /// </summary>
        private int selectedDeviceIndex = 0;
        /// <summary>
        /// Display number chosen with the monitor buttons, or parsed from the display list when
        /// binding. Zero means nothing is chosen, and the rotation handlers refuse to act on zero.
        /// </summary>
        private uint selectedMonitor;
        private DispatcherTimer dispatcherTimer;

        /// <summary>
        /// Saved device bindings. The constructor replaces this list with the one loaded from
        /// storage and sets it as ItemsSource of both active-display list boxes. A List raises no
        /// change events, so every change must be followed by Items.Refresh or wait for the next
        /// one-second tick.
        /// </summary>
        private static List<activeDevices> activeDevicesList = new List<activeDevices>();
        /// <summary>
        /// Live device managers, shared as public static state. It can hold more than one manager
        /// for the same device id. cleanConnectedDevicesList removes neighbours with equal ids, and
        /// btnForget_Click removes all of them.
        /// </summary>
        public static List<DeviceManager> connectedDevices = new List<DeviceManager>();

        private System.Timers.Timer reconnectionTimer;

        /// <summary>
        /// WMI query for Plug and Play entities whose service is "monitor". It is reused on every
        /// background run, and the size of its result is taken as the number of connected monitors.
        /// </summary>
        ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity where service=\"monitor\"");
        /// <summary>
        /// Monitor count last applied to the buttons and label. It starts at 0, so the first
        /// nonzero count from the worker always triggers syncMonitorInformation.
        /// </summary>
        int numberOfMonitorsPrime;
        /// <summary>
        /// Written by the background worker thread in DoWork and read on the UI thread in
        /// RunWorkerCompleted, which runs after DoWork returns.
        /// </summary>
        int numberOfMonitors;
        BackgroundWorker backgroundWorker = new BackgroundWorker();

        /// <summary>
        /// One flag per button, indexed by display number minus one. syncMonitorAnimations reads a
        /// flag and clears it after playing that button's animation.
        /// </summary>
        public static bool[] orientationChanged = new bool[3];
        private bool searching = false;
        /// <summary>
        /// Result of the last paired-device query in btnSearch_Click. It is kept across searches
        /// but only read inside that handler.
        /// </summary>
        private static DeviceInformationCollection pairedDevices;

        /// <summary>
        /// Shared settings object. Each toggle handler changes one value and then calls
        /// saveSettings, and closing the window saves again.
        /// </summary>
        public static GeneralSettings settings = new GeneralSettings();

        /// <summary>
        /// The single tray icon for the window's lifetime. createNotificationIcon reconfigures it
        /// each time it is called, and btnExitProgram_Click disposes it.
        /// </summary>
        WinForms.NotifyIcon notifyIcon = new WinForms.NotifyIcon();


        /// <summary>
        /// The current user's Run key, opened writable when the field is initialized, before the
        /// constructor body runs. The presence of the app's value in it is what marks
        /// start-with-Windows as on.
        /// </summary>
        Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);

        /// <summary>
        /// The order matters here. The storyboards must be in Resources before any animation is
        /// played, settings are applied before saved devices are connected, and the reconnection
        /// timer starts last, once activeDevicesList holds the loaded bindings.
        /// </summary>
        public MainWindow()
        {
            // Lets Velopack handle its install and update startup hooks before any window content
            // is built.
            VelopackApp.Build().Run();
            InitializeComponent();

            // Rotation origin at the centre of each button, so a 90 degree turn spins the button
            // in place instead of around its top-left corner.
            var point = new Point(0.5, 0.5);
            // Each button needs its own RotateTransform. Without one, the storyboard path
            // "(UIElement.RenderTransform).(RotateTransform.Angle)" would have nothing to animate.
            btnMonitor2.RenderTransform = new RotateTransform();
            btnMonitor2.RenderTransformOrigin = point;
            btnMonitor1.RenderTransform = new RotateTransform();
            btnMonitor1.RenderTransformOrigin = point;
            btnMonitor3.RenderTransform = new RotateTransform();
            btnMonitor3.RenderTransformOrigin = point;



            // LANDSCAPE -> PORTRAIT_FLIPPED
            var btnMonitor2AnimationFW = new Storyboard();
            var btnMonitor2AnimationBW = new Storyboard();
            var btnMonitor1AnimationFW = new Storyboard();
            var btnMonitor1AnimationBW = new Storyboard();
            var btnMonitor3AnimationFW = new Storyboard();
            var btnMonitor3AnimationBW = new Storyboard();
            // All six animations reuse this 0.7 second duration. Every DoubleAnimation below reads
            // it from the monitor 2 forward storyboard.
            btnMonitor2AnimationFW.Duration = new Duration(TimeSpan.FromSeconds(0.7));
            // Forward turns a button from 0 to 90 degrees, which is how a portrait display is
            // shown. Backward returns it from 90 to 0 for landscape.
            DoubleAnimation monitor2AnimationFW = new DoubleAnimation
            {
                From = 0,
                To = 90,
                Duration = btnMonitor2AnimationFW.Duration,
            };
            DoubleAnimation monitor2AnimationBW = new DoubleAnimation()
            {
                From = 90,
                To = 0,
                Duration = btnMonitor2AnimationFW.Duration,
            };
            DoubleAnimation monitor1AnimationFW = new DoubleAnimation()
            {
                From = 0,
                To = 90,
                Duration = btnMonitor2AnimationFW.Duration,
            };
            DoubleAnimation monitor1AnimationBW = new DoubleAnimation()
            {
                From = 90,
                To = 0,
                Duration = btnMonitor2AnimationFW.Duration,
            };
            DoubleAnimation monitor3AnimationFW = new DoubleAnimation()
            {
                From = 0,
                To = 90,
                Duration = btnMonitor2AnimationFW.Duration,
            };
            DoubleAnimation monitor3AnimationBW = new DoubleAnimation()
            {
                From = 90,
                To = 0,
                Duration = btnMonitor2AnimationFW.Duration,
            };
            // Each animation is aimed at one monitor button, so starting a storyboard turns only
            // that button.
            Storyboard.SetTarget(monitor2AnimationFW, btnMonitor2);
            Storyboard.SetTarget(monitor2AnimationBW, btnMonitor2);
            Storyboard.SetTarget(monitor1AnimationFW, btnMonitor1);
            Storyboard.SetTarget(monitor1AnimationBW, btnMonitor1);
            Storyboard.SetTarget(monitor3AnimationFW, btnMonitor3);
            Storyboard.SetTarget(monitor3AnimationBW, btnMonitor3);
            // The same path is used for every animation. It reaches the Angle of the
            // RotateTransform assigned above.
            Storyboard.SetTargetProperty(monitor2AnimationFW, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
            Storyboard.SetTargetProperty(monitor2AnimationBW, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
            Storyboard.SetTargetProperty(monitor1AnimationFW, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
            Storyboard.SetTargetProperty(monitor1AnimationBW, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
            Storyboard.SetTargetProperty(monitor3AnimationFW, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
            Storyboard.SetTargetProperty(monitor3AnimationBW, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
            btnMonitor2AnimationFW.Children.Add(monitor2AnimationFW);
            btnMonitor2AnimationBW.Children.Add(monitor2AnimationBW);
            btnMonitor1AnimationFW.Children.Add(monitor1AnimationFW);
            btnMonitor1AnimationBW.Children.Add(monitor1AnimationBW);
            btnMonitor3AnimationFW.Children.Add(monitor3AnimationFW);
            btnMonitor3AnimationBW.Children.Add(monitor3AnimationBW);
            // The keys must match the strings that btnMonitorAnimations looks up.
            // ResourceDictionary.Add throws if a key is already present.
            Resources.Add("btnMonitor2AnimationFW", btnMonitor2AnimationFW);
            Resources.Add("btnMonitor2AnimationBW", btnMonitor2AnimationBW);
            Resources.Add("btnMonitor1AnimationFW", btnMonitor1AnimationFW);
            Resources.Add("btnMonitor1AnimationBW", btnMonitor1AnimationBW);
            Resources.Add("btnMonitor3AnimationFW", btnMonitor3AnimationFW);
            Resources.Add("btnMonitor3AnimationBW", btnMonitor3AnimationBW);





            // ApplicationIdle priority means a tick runs only once the UI thread has no
            // higher-priority work. Ticks come once per second.
            dispatcherTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimer.Start();


            reconnectionTimer = new System.Timers.Timer(15 * 1000); // 15 second timer, safety net for reconnection
            // Elapsed comes on a thread-pool thread, so each tick is handed to the UI dispatcher, the
            // one thread that uses the device lists.
            reconnectionTimer.Elapsed += (timerSender, timerArgs) => Dispatcher.InvokeAsync(() => reconnectionTimer_Tick(timerSender, timerArgs));    // If timer fires, then connection was probably dropped, attempt to reconnect
            // The timer repeats every 15 seconds until the process ends. Nothing in the window
            // stops it.
            reconnectionTimer.AutoReset = true;


            // Screen device names look like "\\.\DISPLAY2". Trimming the leading backslashes and
            // dots leaves "DISPLAY2", and btnConnectND_Clicked later takes the digits from it,
            // giving 2.
            foreach (var item in WinForms.Screen.AllScreens)
            {
                LBActiveDisplays.Items.Add(item.DeviceName.TrimStart('\\', '.'));
            }

            // An existing Run value means startup was on. The toggle handler is called with null
            // arguments, so it animates the slider to the opposite of its current position, writes
            // the registry value again and saves the settings.
            if (registryKey.GetValue("Jalverel.Client_v1.0") != null)
            {
                btnStartWithWindows_Click(null, null);
            }

            // The same toggle trick restores the notifications switch when the setting is on.
            if (settings.getNotifications())
            {
                btnNotifications_Click(null, null);
            }

            // Animation type 0 shows "Off" and 1 shows "Rotate". Any other value leaves the split
            // button's content as it was.
            if (settings.getAnimationType() == 0)
            {
                btnSplitButton.Content = "Off";
            }
            else if (settings.getAnimationType() == 1)
            {
                btnSplitButton.Content = "Rotate";
            }

            // With minimize-to-tray on, the tray icon is created first and the switch is then
            // flipped to match the setting.
            if (settings.getMinimizeToTray() == true)
            {
                createNotificationIcon();
                btnMinimizeToTray_Click(null, null);

            }

            // Load saved data onto main display
            activeDevicesList = DeviceSerialization.loadDevice();
            // Both list boxes share one list instance, so a change shows in both after a refresh.
            LBActiveDisplaysMain.ItemsSource = activeDevicesList;
            LBActiveDisplaysMain_DeviceTab.ItemsSource = activeDevicesList;

            // Each saved binding is handed to SearchingUtilities.initialConnect with its name, id
            // and display number. On an empty list nothing is connected.
            if (activeDevicesList.Count != 0)
            {
                for (int i = 0; i < activeDevicesList.Count; i++)
                {
                    SearchingUtilities.initialConnect(activeDevicesList[i].deviceName, activeDevicesList[i].deviceId, activeDevicesList[i].monitor);
                }

            }

            Console.WriteLine(connectedDevices);

            // The dispatcher timer started above cannot tick until this constructor returns,
            // because ticks run on this same thread. That means the worker's handlers are attached
            // before its first run.
            initializeBackgroundWorker(); // Background Worker for cleaning up stale data, checking number of connected monitors


            // Built in code, because the menu items need the Rotate_Click and Off_Click handlers
            // attached.
            setupAnimationDropdown();
            reconnectionTimer.Start();
        }

        /// <summary>
        /// Checks the update feed, returns quietly when there is nothing newer, and otherwise
        /// downloads the update. It then applies the update and restarts the process, so nothing
        /// after ApplyUpdatesAndRestart in the caller should be relied on.
        /// </summary>
        private static async Task UpdateApp()
        {
            UpdateManager mgr = new UpdateManager(@"https://updates.example/client-download");

            // check for new version
            var newVersion = await mgr.CheckForUpdatesAsync();
            if (newVersion == null)
            {
                // no update available
                return;
            }

            // download new version
            await mgr.DownloadUpdatesAsync(newVersion);

            // install new version and restart app
            mgr.ApplyUpdatesAndRestart(newVersion);
        }

        /// <summary>
        /// Only shows the window. Unlike NotifyIcon_Click, it leaves the taskbar flag and the
        /// window state as they were.
        /// </summary>
        private void Icon_Click(object sender, EventArgs e)
        {
            Show();

        }

        /// <summary>
        /// Lists the paired Bluetooth LE devices whose name contains the filter text and that are
        /// not already bound. Each one is shown by name and by the tail of its id, which is what
        /// the selection handler matches on.
        /// </summary>
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            pairedDevices = await DeviceInformation.FindAllAsync(BluetoothLEDevice.GetDeviceSelectorFromPairingState(true));

            Console.WriteLine(pairedDevices.Count);
            // The list is rebuilt from scratch, so a device bound since the last search drops out
            // of it.
            newDevicesList.Clear();
            Console.WriteLine(activeDevicesList.Count);

            for (int i = 0; i < pairedDevices.Count; i++)
            {
                Console.WriteLine(pairedDevices[i].Name);
                // Only paired devices whose name contains "Jalverel" are listed. Name is read
                // without a null check.
                if (pairedDevices[i].Name.Contains("Jalverel"))
                {
                    bool foundActiveDevice = false;
                    for (int j = 0; j < activeDevicesList.Count; j++)
                    {
                        // Uses Contains rather than equality, so a saved id that contains the
                        // paired id counts as already bound.
                        if (activeDevicesList[j].deviceId.Contains(pairedDevices[i].Id))
                        {
                            foundActiveDevice = true;
                        }
                    }
                    if (foundActiveDevice == false)
                    {
                        newDevicesList.Add(pairedDevices[i]);
                    }
                }
            }

            List<NewDevicesListDisplay> newDevicesListDisplay = new List<NewDevicesListDisplay>();
            for (int i = 0; i < newDevicesList.Count; i++)
            {
                // Shows the last 17 characters of the device id. An id shorter than 17 characters
                // would make Substring throw.
                newDevicesListDisplay.Add(new NewDevicesListDisplay(newDevicesList[i].Name, newDevicesList[i].Id.Substring(newDevicesList[i].Id.Length - 17)));
            }
            // A new list is assigned on each search instead of being updated, so no refresh call
            // is needed.
            LBNewDevices.ItemsSource = newDevicesListDisplay;
        }

        /// <summary>
        /// Binds the selected new device to the selected display. It checks both selections and
        /// that the display is free, then connects, records the binding and saves the whole list.
        /// </summary>
        private async void btnConnectND_Clicked(object sender, RoutedEventArgs e)
        {
            if (LBActiveDisplays.SelectedItem != null)
            {
                // Takes the first run of digits in the entry, so "DISPLAY3" becomes 3. An entry
                // without digits would make int.Parse throw.
                string numberOnly = Regex.Match(LBActiveDisplays.SelectedItem.ToString(), @"\d+").Value;
                selectedMonitor = (uint)int.Parse(numberOnly);
            }
            else
            {
                TBBindSelectionWarning.Visibility = Visibility.Visible;
                return; //LBActiveDisplays.SelectedItem returns string such as "Display 1", "Display 2", etc.
            }

            // A device must be chosen too. The same warning covers both missing selections.
            if (LBNewDevices.SelectedItem == null)
            {
                TBBindSelectionWarning.Visibility = Visibility.Visible;
                return;
            }

            // Only one device per display. Binding stops if any saved entry already uses this
            // display number.
            for (int i = 0; i < activeDevicesList.Count; i++)
            {
                if (selectedMonitor == activeDevicesList[i].monitor)
                {
                    TBBindWarning.Visibility = Visibility.Visible;
                    return;
                }
            }


            // The device is taken from newDevicesList through selectedDeviceIndex, which the
            // selection handler set from the row picked in the list.
            DeviceManager deviceManager = new DeviceManager(selectedMonitor, newDevicesList[selectedDeviceIndex].Id);
            bool connectionSuccessful = await (deviceManager.Connect(newDevicesList[selectedDeviceIndex].Id));
            if (connectionSuccessful)
                connectedDevices.Add(deviceManager);

            // The device is saved even when Connect returned false, and marked connected only when
            // it did. Otherwise it is not added to connectedDevices, and the reconnection timer
            // retries it later.
            activeDevices activeDevice = new activeDevices(newDevicesList[selectedDeviceIndex].Name, newDevicesList[selectedDeviceIndex].Id, 0, selectedMonitor, 0,true);
            activeDevice.connected = connectionSuccessful;
            activeDevicesList.Add(activeDevice);

            // Only the main list is refreshed here. The device-tab list shows the new entry on the
            // next one-second tick.
            LBActiveDisplaysMain.Items.Refresh(); // Refresh the active display panel, will now show newly connected display
            // The full list is saved after every new binding, whether or not the connection
            // succeeded.
            DeviceSerialization.saveDevice(activeDevicesList);
            TBBindWarning.Visibility = Visibility.Collapsed;

            // Create Windows Notification
            new NotificationManager("Device Connected", "Display " + activeDevice.monitor.ToString() + " is now managed");

            // Clears the selection warning only after a successful bind. The early returns above
            // leave it showing.
            TBBindSelectionWarning.Visibility = Visibility.Collapsed;
            return;


        }


        /// <summary>
        /// Maps the chosen display row back to its entry in newDevicesList. The row holds only the
        /// id tail, so the first id containing that tail is the one sought. If several match, the
        /// last wins, and if none match the index keeps its old value.
        /// </summary>
        private void LBNewDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LBNewDevices.SelectedItem != null)
            {
                NewDevicesListDisplay selectedItem = (NewDevicesListDisplay)LBNewDevices.SelectedItem;



                for (int i = 0; i < newDevicesList.Count; i++)
                {
                    if (newDevicesList[i].Id.Contains(selectedItem.deviceId))
                        selectedDeviceIndex = i;
                }
                Console.WriteLine(newDevicesList[selectedDeviceIndex].Id);
            }

        }

        /// <summary>
        /// Stops the first manager whose id equals the selected binding's id. It removes its
        /// value-change handler, stops its timer and clears its device. The manager stays in
        /// connectedDevices and the binding stays saved, so the reconnection timer does not pick
        /// this device up again.
        /// </summary>
        private async void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            if (LBActiveDisplaysMain_DeviceTab.SelectedItem == null)
            {
                TBConnectWarning.Visibility = Visibility.Visible;
                return;
            }
            TBConnectWarning.Visibility = Visibility.Collapsed;

            if (LBActiveDisplaysMain_DeviceTab.SelectedItem != null)
            {
                activeDevices selectedDevice = (activeDevices)LBActiveDisplaysMain_DeviceTab.SelectedItem;

                for (int i = 0; i < connectedDevices.Count; i++)
                {
                    // This compares ids exactly, unlike the Contains match used in
                    // btnSearch_Click.
                    if (selectedDevice.deviceId == connectedDevices[i].getDeviceId())
                    {
                        connectedDevices[i].RemoveValueChangedHandlerConnection();
                        connectedDevices[i].stopReconnectionTimer();
                        await connectedDevices[i].ClearBluetoothLEDeviceAsync();
                        return;
                    }
                }
            }
        }





        /// <summary>
        /// Highlights the monitor button that matches the last character of the selected entry's
        /// text, which is 1, 2 or 3. Any other last character changes nothing. Only the borders
        /// change. selectedMonitor is set by the monitor buttons alone.
        /// </summary>
        private void LBActiveDisplaysMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LBActiveDisplaysMain.SelectedItem != null)
            {
                string lastChar = LBActiveDisplaysMain.SelectedItem.ToString().Substring(LBActiveDisplaysMain.SelectedItem.ToString().Length - 1);

                if (lastChar == "1")
                {
                    // Only the chosen button gets a visible border. The other two keep their
                    // thickness but get a transparent brush.
                    btnMonitor1.BorderThickness = new Thickness(3, 3, 3, 3);
                    btnMonitor1.BorderBrush = new SolidColorBrush(Colors.DarkSlateBlue);

                    btnMonitor3.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    btnMonitor2.BorderBrush = new SolidColorBrush(Colors.Transparent);
                }
                else if (lastChar == "2")
                {
                    btnMonitor2.BorderThickness = new Thickness(3, 3, 3, 3);
                    btnMonitor2.BorderBrush = new SolidColorBrush(Colors.DarkSlateBlue);

                    btnMonitor1.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    btnMonitor3.BorderBrush = new SolidColorBrush(Colors.Transparent);
                }
                else if (lastChar == "3")
                {
                    btnMonitor3.BorderThickness = new Thickness(3, 3, 3, 3);
                    btnMonitor3.BorderBrush = new SolidColorBrush(Colors.DarkSlateBlue);

                    btnMonitor1.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    btnMonitor2.BorderBrush = new SolidColorBrush(Colors.Transparent);
                }
            }
        }

        //Selects monitor from UI buttons
        private void btnMonitor1_Click(object sender, RoutedEventArgs e)
        {
            // This number is what the rotation buttons act on until another button is clicked.
            selectedMonitor = 1;
            btnMonitor1.BorderThickness = new Thickness(3, 3, 3, 3);
            btnMonitor1.BorderBrush = new SolidColorBrush(Colors.DarkSlateBlue);

            btnMonitor3.BorderBrush = new SolidColorBrush(Colors.Transparent);
            btnMonitor2.BorderBrush = new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>
        /// Same as btnMonitor1_Click, for display 2.
        /// </summary>
        private void btnMonitor2_Click(object sender, RoutedEventArgs e)
        {
            selectedMonitor = 2;
            btnMonitor2.BorderThickness = new Thickness(3, 3, 3, 3);
            btnMonitor2.BorderBrush = new SolidColorBrush(Colors.DarkSlateBlue);

            btnMonitor3.BorderBrush = new SolidColorBrush(Colors.Transparent);
            btnMonitor1.BorderBrush = new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>
        /// Same as btnMonitor1_Click, for display 3.
        /// </summary>
        private void btnMonitor3_Click(object sender, RoutedEventArgs e)
        {
            selectedMonitor = 3;
            btnMonitor3.BorderThickness = new Thickness(3, 3, 3, 3);
            btnMonitor3.BorderBrush = new SolidColorBrush(Colors.DarkSlateBlue);

            btnMonitor1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            btnMonitor2.BorderBrush = new SolidColorBrush(Colors.Transparent);
        }


        // Rotates the selected display and plays the matching button animation
        private async void btnLandscape_Click(object sender, RoutedEventArgs e)
        {
            // Zero means no display is chosen yet. The warning stays until a rotation runs with a
            // display selected.
            if (selectedMonitor == 0)
            {
                lblMainWarning.Visibility = Visibility.Visible;
                return;
            }
            lblMainWarning.Visibility = Visibility.Collapsed;

            // The App animation for this display starts first. The display is then rotated 550 ms
            // later.
            App.launchAnimation(1, 0, (int)selectedMonitor);
            await Task.Delay(550);
            // Landscape is 0 degrees clockwise. The button then turns back from 90 to 0 degrees.
            Display.Rotate(selectedMonitor, Display.Orientations.DEGREES_CW_0);

            btnMonitorAnimations("BW", (int)selectedMonitor);
        }

        /// <summary>
        /// Portrait is 270 degrees clockwise, and the button turns forward to 90 degrees.
        /// </summary>
        private async void btnPortrait_Click(object sender, RoutedEventArgs e)
        {
            if (selectedMonitor == 0)
            {
                lblMainWarning.Visibility = Visibility.Visible;
                return;
            }
            lblMainWarning.Visibility = Visibility.Collapsed;

            App.launchAnimation(0, 1, (int)selectedMonitor);
            await Task.Delay(550);
            Display.Rotate(selectedMonitor, Display.Orientations.DEGREES_CW_270);

            btnMonitorAnimations("FW", (int)selectedMonitor);
        }

        /// <summary>
        /// The flipped orientations rotate at once, with no App animation or delay. The button
        /// shows only two angles, so flipped landscape shares the backward animation with
        /// landscape.
        /// </summary>
        private void btnLandscapeFlipped_Click(object sender, RoutedEventArgs e)
        {
            if (selectedMonitor == 0)
            {
                lblMainWarning.Visibility = Visibility.Visible;
                return;
            }
            lblMainWarning.Visibility = Visibility.Collapsed;

            Display.Rotate(selectedMonitor, Display.Orientations.DEGREES_CW_180);

            btnMonitorAnimations("BW", (int)selectedMonitor);
        }

        /// <summary>
        /// Flipped portrait is 90 degrees clockwise and shares the forward animation with portrait.
        /// </summary>
        private void btnPortraitFlipped_Click(object sender, RoutedEventArgs e)
        {
            if (selectedMonitor == 0)
            {
                lblMainWarning.Visibility = Visibility.Visible;
                return;
            }
            lblMainWarning.Visibility = Visibility.Collapsed;

            Display.Rotate(selectedMonitor, Display.Orientations.DEGREES_CW_90);

            btnMonitorAnimations("FW", (int)selectedMonitor);
        }

        // Orientates the monitors accordingly to how they're physically positioned
        private void btnSync_Click(object sender, RoutedEventArgs e)
        {
            // Saved positions 0, 1, 2 and 3 map to 0, 270, 180 and 90 degrees clockwise, the same
            // as the four orientation buttons. Any other position leaves that display as it is,
            // and no button animation is played here.
            for (int i = 0; i < activeDevicesList.Count; i++)
            {
                if (activeDevicesList[i].monitorPosition == 0)
                {
                    Display.Rotate(activeDevicesList[i].monitor, Display.Orientations.DEGREES_CW_0);
                }
                else if (activeDevicesList[i].monitorPosition == 1)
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
        /// Removes the selected binding for good. Every manager with that id is detached, stopped,
        /// cleared and dropped, and then the binding is removed and the list saved. The lists here
        /// are not refreshed, so the next one-second tick shows the removal.
        /// </summary>
        private async void btnForget_Click(object sender, RoutedEventArgs e)
        {
            if (LBActiveDisplaysMain_DeviceTab.SelectedItem == null)
            {
                TBConnectWarning.Visibility = Visibility.Visible;
                return;
            }
            TBConnectWarning.Visibility = Visibility.Collapsed;

            if (LBActiveDisplaysMain_DeviceTab.SelectedItem != null)
            {
                activeDevices deviceRemoval = (activeDevices)LBActiveDisplaysMain_DeviceTab.SelectedItem;

                for (int i = 0; i < activeDevicesList.Count; i++)
                {
                    if (activeDevicesList[i].deviceId == deviceRemoval.deviceId)
                    {
                        // After a removal j steps back, so the entry shifted into index j is checked
                        // too, and a duplicate manager placed right after a match goes as well.
                        for (int j = 0; j < connectedDevices.Count; j++)
                        {
                            if (connectedDevices[j].getDeviceId() == deviceRemoval.deviceId)
                            {
                                connectedDevices[j].RemoveValueChangedHandlerConnection();
                                connectedDevices[j].stopReconnectionTimer();
                                await connectedDevices[j].ClearBluetoothLEDeviceAsync();
                                connectedDevices.Remove(connectedDevices[j]);
                                j--;
                            }
                        }
                        // Removing by element while still inside the loop is fine, because the
                        // method returns right after saving.
                        activeDevicesList.Remove(activeDevicesList[i]);
                        DeviceSerialization.saveDevice(activeDevicesList);
                        return;
                    }
                }
            }
        }


        /// <summary>
        /// Reconnects a binding that already has a manager by clearing its device and connecting
        /// again with the same id. A binding with no manager in connectedDevices is left to the
        /// reconnection timer, and this click does nothing for it.
        /// </summary>
        private async void btnConnectActive_Click(object sender, RoutedEventArgs e)
        {
            if (LBActiveDisplaysMain_DeviceTab.SelectedItem == null)
            {
                TBConnectWarning.Visibility = Visibility.Visible;
                return;
            }
            TBConnectWarning.Visibility = Visibility.Collapsed;

            activeDevices deviceReconnect = (activeDevices)LBActiveDisplaysMain_DeviceTab.SelectedItem;

            for (int i = 0; i < connectedDevices.Count; i++)
            {
                if (deviceReconnect.deviceId == connectedDevices[i].getDeviceId())
                {
                    // Marked as an initial connection before clearing, so that Connect treats this
                    // as a fresh start.
                    connectedDevices[i].setInitialConnect(true);
                    await connectedDevices[i].ClearBluetoothLEDeviceAsync();
                    await connectedDevices[i].Connect(connectedDevices[i].getDeviceId());

                    // Create Windows Notification
                    new NotificationManager("Device Reconnected", "Display " + deviceReconnect.monitor.ToString() + " is now managed");

                    return;
                }
            }
        }

        /// <summary>
        /// Flips the start-with-Windows switch by moving the slider to its other end in growing
        /// steps. The step goes 0.1, 0.2, 0.3 and so on, so after n steps the slider has moved
        /// 0.05·n·(n+1). It passes 10 at step 14, where 0.05·14·15 = 10.5. The loop ends only when
        /// Value reads exactly 0 or 10, so it relies on the slider clamping the overshoot to its
        /// range.
        /// </summary>
        private async void btnStartWithWindows_Click(object sender, RoutedEventArgs e)
        {
            double sliderStep = 0.1;

            if (sliderStartWithWindows.Value == 10)
            {
                while (sliderStartWithWindows.Value != 0)
                {
                    sliderStartWithWindows.Value -= sliderStep;
                    sliderStep += 0.1;
                    await Task.Delay(1);
                }
                btnStartWithWindows.Background = new SolidColorBrush(Color.FromRgb(45, 45, 48));
                lblOnStartupStatus.Text = "Off";

                // DeleteValue with false does not throw when the value is already missing.
                settings.setStartWithWindows(false);

                //Remove registry key
                registryKey.DeleteValue("Jalverel.Client_v1.0", false);
            }
            else
            {
                while (sliderStartWithWindows.Value != 10)
                {
                    sliderStartWithWindows.Value = sliderStartWithWindows.Value + sliderStep;
                    sliderStep += 0.1;
                    await Task.Delay(1);
                }
                btnStartWithWindows.Background = Brushes.DarkSlateBlue;
                lblOnStartupStatus.Text = "On";

                settings.setStartWithWindows(true);

                //Add registry key
                registryKey.SetValue("Jalverel.Client_v1.0", WinForms.Application.ExecutablePath);
            }
            // Saved on both branches, so the stored setting always matches the slider's end
            // position.
            settings.saveSettings();
        }

        // Disable Colors Animations
        private void Off_Click(object sender, RoutedEventArgs e)
        {
            // Type 0 is Off. The constructor maps it back to this label at startup.
            btnSplitButton.Content = "Off";
            settings.setAnimationType(0);
            settings.saveSettings();
        }

        private void Rotate_Click(object sender, RoutedEventArgs e)
        {
            // Type 1 is Rotate. The constructor maps it back to this label at startup.
            btnSplitButton.Content = "Rotate";
            settings.setAnimationType(1);
            settings.saveSettings();
        }

        /// <summary>
        /// Same slider toggle as btnStartWithWindows_Click, for the notifications setting only. No
        /// registry key is involved.
        /// </summary>
        private async void btnNotifications_Click(object sender, RoutedEventArgs e)
        {
            double sliderStep = 0.1;

            if (sliderNotifications.Value == 10)
            {
                while (sliderNotifications.Value != 0)
                {
                    sliderNotifications.Value -= sliderStep;
                    sliderStep += 0.1;
                    await Task.Delay(1);
                }
                btnNotifications.Background = new SolidColorBrush(Color.FromRgb(45, 45, 48));
                lblNotificationStatus.Text = "Off";

                settings.setNotifications(false);

            }
            else
            {
                while (sliderNotifications.Value != 10)
                {
                    sliderNotifications.Value = sliderNotifications.Value + sliderStep;
                    sliderStep += 0.1;
                    await Task.Delay(1);
                }
                btnNotifications.Background = Brushes.DarkSlateBlue;
                lblNotificationStatus.Text = "On";

                settings.setNotifications(true);

            }
            settings.saveSettings();
        }

        /// <summary>
        /// Same slider toggle again, for minimize-to-tray. It does not create or remove the tray
        /// icon. That happens on close or minimize while the setting is on.
        /// </summary>
        private async void btnMinimizeToTray_Click(object sender, RoutedEventArgs e)
        {
            double sliderStep = 0.1;

            if (sliderMinimizeToTray.Value == 10)
            {
                while (sliderMinimizeToTray.Value != 0)
                {
                    sliderMinimizeToTray.Value -= sliderStep;
                    sliderStep += 0.1;
                    await Task.Delay(1);
                }
                btnMinimizeToTray.Background = new SolidColorBrush(Color.FromRgb(45, 45, 48));
                lblMinimizeToTrayStatus.Text = "Off";

                settings.setMinimizeToTray(false);

            }
            else
            {
                while (sliderMinimizeToTray.Value != 10)
                {
                    sliderMinimizeToTray.Value = sliderMinimizeToTray.Value + sliderStep;
                    sliderStep += 0.1;
                    await Task.Delay(1);
                }
                btnMinimizeToTray.Background = Brushes.DarkSlateBlue;
                lblMinimizeToTrayStatus.Text = "On";
                settings.setMinimizeToTray(true);

            }


            settings.saveSettings();
        }

        /// <summary>
        /// Saves the settings whenever the window closes, including through Shutdown.
        /// </summary>
        private void MainWindow1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            settings.saveSettings();
        }

        private void MainWindow1_StateChanged(object sender, EventArgs e)
        {
            // Minimizing without the setting leaves the window on the taskbar as usual.
            if (WindowState == WindowState.Minimized && settings.getMinimizeToTray() == true)
            {
                // Each minimize calls createNotificationIcon again, which replaces the menu and the
                // Click handler, so one click runs NotifyIcon_Click once.
                createNotificationIcon();

            }
        }

        /// <summary>
        /// Brings the window back from either a hide or a minimize to the tray. It shows the
        /// window, restores it to the taskbar and sets its state to Normal.
        /// </summary>
        private void NotifyIcon_Click(object sender, EventArgs e)
        {
            Show();
            ShowInTaskbar = true;
            WindowState = WindowState.Normal;
            BringIntoView();
        }

        /// <summary>
        /// The close button exits only when minimize-to-tray is off.
        /// </summary>
        private void btnCloseWindow_Click(object sender, RoutedEventArgs e)
        {
            if (settings.getMinimizeToTray() == true)
            {
                // Hiding keeps the timers and Bluetooth managers running in the background. Only
                // the Exit button or Shutdown ends the app. The tray icon is the way back, and is
                // made here too when the setting was turned on since the start.
                createNotificationIcon();
                Hide();
            }
            else Application.Current.Shutdown();
        }

        private void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between maximized and normal.
            if (this.WindowState == System.Windows.WindowState.Maximized)
                this.WindowState = System.Windows.WindowState.Normal;
            else this.WindowState = System.Windows.WindowState.Maximized;

            // The layout fills the window, maximized or restored, and the corners are rounded only
            // when restored.
            windowGrid.Height = double.NaN;
            windowGrid.Width = double.NaN;
            windowBorder.Height = double.NaN;
            windowBorder.Width = double.NaN;
            windowBorder.CornerRadius = new CornerRadius(this.WindowState == System.Windows.WindowState.Maximized ? 0 : 15);
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Minimizing may move the window to the tray through MainWindow1_StateChanged.
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// DragMove throws unless the left button is down, so other buttons are ignored.
        /// </summary>
        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void border_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        //Dispose of notifyIcon and gracefully close program
        private void btnExitProgram_Click(object sender, RoutedEventArgs e)
        {

            // The tray icon is disposed before shutting down so that no stale icon is left in the
            // notification area. Shutdown ends the app even while hidden animation windows remain.
            notifyIcon.Dispose();
            // Ends the app from the Exit button or the tray menu, whatever the minimize-to-tray
            // setting.
            Application.Current.Shutdown();
        }




        /// <summary>
        /// Runs each second when the UI thread is idle. If the worker is still busy from the last
        /// tick, this tick skips starting it but still refreshes both lists and the battery
        /// circles.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Start Background Worker for cleaning up stale connections
            if (!backgroundWorker.IsBusy)
                backgroundWorker.RunWorkerAsync();

            LBActiveDisplaysMain.Items.Refresh();           //Keep active display list updated for connection status
            LBActiveDisplaysMain_DeviceTab.Items.Refresh(); // Keep Device Tab list updated for connection status
            // Battery display is redrawn every tick from the managers' latest power levels.
            updateBatteryUI();
            Console.WriteLine(connectedDevices.Count);

        }
        /// <summary>
        /// Handlers are attached once. RunWorkerAsync is only ever called from the dispatcher tick,
        /// which comes after this.
        /// </summary>
        private void initializeBackgroundWorker()
        {
            backgroundWorker.DoWork += backgroundWorkerDoWork;
            backgroundWorker.RunWorkerCompleted += backgroundWorkerRunWorkerCompleted;
        }

        /// <summary>
        /// Compares each manager only with the next one, and removes the second when their ids are
        /// equal. For example, [A, A, B] becomes [A, B], but in [A, B, A] the two A entries are not
        /// neighbours and both stay. With zero or one entries the bound is below 1 and the loop
        /// does not run.
        /// </summary>
        private void cleanConnectedDevicesList(BackgroundWorker worker, DoWorkEventArgs e)
        {

            for (int i = 0; i < connectedDevices.Count - 1; i++) // -1 here to account for loop accessing next element prior to removing element
            {
                if (connectedDevices[i].getDeviceId() == connectedDevices[i + 1].getDeviceId())
                {
                    connectedDevices.RemoveAt(i + 1);
                }
            }
        }

        /// <summary>
        /// Two passes. The first draws each subscribed manager's power level on the circle for its
        /// display number. The second dims or restores each circle from its binding's connected
        /// flag. Display numbers outside 1 to 3 and power levels outside 0 to 5 are ignored.
        /// </summary>
        private void updateBatteryUI()
        {
            for (int i = 0; i < connectedDevices.Count; i++)
            {
                // Managers that are not subscribed keep whatever their circle last showed.
                if (connectedDevices[i].getSubscribedForNotifications())
                {
                    // Level 0 is the fullest. Levels 0 to 3 show 100, 75, 50 and 25 percent in
                    // green, yellow, orange and red.
                    if (connectedDevices[i].getPowerLevel() == 0)
                    {
                        if (connectedDevices[i].getDisplayNumber() == 1)
                        {
                            ProgressBarCircleDevice1.Value = 100;
                            ProgressBarCircleDevice1.Text = "100%";
                            ProgressBarCircleDevice1.Foreground = Brushes.Green;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == 2)
                        {
                            ProgressBarCircleDevice2.Value = 100;
                            ProgressBarCircleDevice2.Text = "100%";
                            ProgressBarCircleDevice2.Foreground = Brushes.Green;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == 3)
                        {
                            ProgressBarCircleDevice3.Value = 100;
                            ProgressBarCircleDevice3.Text = "100%";
                            ProgressBarCircleDevice3.Foreground = Brushes.Green;
                        }
                    }
                    else if (connectedDevices[i].getPowerLevel() == 1)
                    {
                        if (connectedDevices[i].getDisplayNumber() == 1)
                        {
                            ProgressBarCircleDevice1.Value = 75;
                            ProgressBarCircleDevice1.Text = "75%";
                            ProgressBarCircleDevice1.Foreground = Brushes.Yellow;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == 2)
                        {
                            ProgressBarCircleDevice2.Value = 75;
                            ProgressBarCircleDevice2.Text = "75%";
                            ProgressBarCircleDevice2.Foreground = Brushes.Yellow;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == 3)
                        {
                            ProgressBarCircleDevice3.Value = 75;
                            ProgressBarCircleDevice3.Text = "75%";
                            ProgressBarCircleDevice3.Foreground = Brushes.Yellow;
                        }
                    }
                    else if (connectedDevices[i].getPowerLevel() == 2)
                    {
                        if (connectedDevices[i].getDisplayNumber() == 1)
                        {
                            ProgressBarCircleDevice1.Value = 50;
                            ProgressBarCircleDevice1.Text = "50%";
                            ProgressBarCircleDevice1.Foreground = Brushes.Orange;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == 2)
                        {
                            ProgressBarCircleDevice2.Value = 50;
                            ProgressBarCircleDevice2.Text = "50%";
                            ProgressBarCircleDevice2.Foreground = Brushes.Orange;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == 3)
                        {
                            ProgressBarCircleDevice3.Value = 50;
                            ProgressBarCircleDevice3.Text = "50%";
                            ProgressBarCircleDevice3.Foreground = Brushes.Orange;
                        }
                    }
                    else if (connectedDevices[i].getPowerLevel() == 3)
                    {
                        if (connectedDevices[i].getDisplayNumber() == 1)
                        {
                            ProgressBarCircleDevice1.Value = 25;
                            ProgressBarCircleDevice1.Text = "25%";
                            ProgressBarCircleDevice1.Foreground = Brushes.Red;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == 2)
                        {
                            ProgressBarCircleDevice2.Value = 25;
                            ProgressBarCircleDevice2.Text = "25%";
                            ProgressBarCircleDevice2.Foreground = Brushes.Red;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == 3)
                        {
                            ProgressBarCircleDevice3.Value = 25;
                            ProgressBarCircleDevice3.Text = "25%";
                            ProgressBarCircleDevice3.Foreground = Brushes.Red;
                        }
                    }
                    else if (connectedDevices[i].getPowerLevel() == 4)
                    {
                        // Level 4 empties the circle and shows the text "Low Power" in red.
                        if (connectedDevices[i].getDisplayNumber() == 1)
                        {
                            ProgressBarCircleDevice1.Value = 0;
                            ProgressBarCircleDevice1.Text = "Low Power";
                            ProgressBarCircleDevice1.Foreground = Brushes.Red;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == 2)
                        {
                            ProgressBarCircleDevice2.Value = 0;
                            ProgressBarCircleDevice2.Text = "Low Power";
                            ProgressBarCircleDevice2.Foreground = Brushes.Red;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == 3)
                        {
                            ProgressBarCircleDevice3.Value = 0;
                            ProgressBarCircleDevice3.Text = "Low Power";
                            ProgressBarCircleDevice3.Foreground = Brushes.Red;
                        }
                    }
                    else if (connectedDevices[i].getPowerLevel() == 5)
                    {
                        // Level 5 also empties the circle, but shows "Recharge".
                        if (connectedDevices[i].getDisplayNumber() == 1)
                        {
                            ProgressBarCircleDevice1.Value = 0;
                            ProgressBarCircleDevice1.Text = "Recharge";
                            ProgressBarCircleDevice1.Foreground = Brushes.Red;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == 2)
                        {
                            ProgressBarCircleDevice2.Value = 0;
                            ProgressBarCircleDevice2.Text = "Recharge";
                            ProgressBarCircleDevice2.Foreground = Brushes.Red;
                        }
                        else if (connectedDevices[i].getDisplayNumber() == 3)
                        {
                            ProgressBarCircleDevice3.Value = 0;
                            ProgressBarCircleDevice3.Text = "Recharge";
                            ProgressBarCircleDevice3.Foreground = Brushes.Red;
                        }
                    }
                }
            }
            // A binding that is not connected leaves its circle at 0.25 opacity and disabled. A
            // connected one restores full opacity.
            for (int i = 0; i < activeDevicesList.Count; i++)
            {
                if (activeDevicesList[i].connected == false)
                {
                    if (activeDevicesList[i].monitor == 1)
                    {
                        ProgressBarCircleDevice1.IsEnabled = false;
                        ProgressBarCircleDevice1.Opacity = 0.25;
                    }
                    else if (activeDevicesList[i].monitor == 2)
                    {
                        ProgressBarCircleDevice2.IsEnabled = false;
                        ProgressBarCircleDevice2.Opacity = 0.25;
                    }
                    else if (activeDevicesList[i].monitor == 3)
                    {
                        ProgressBarCircleDevice3.IsEnabled = false;
                        ProgressBarCircleDevice3.Opacity = 0.25;
                    }
                }
                else if (activeDevicesList[i].connected == true)
                {
                    if (activeDevicesList[i].monitor == 1)
                    {
                        ProgressBarCircleDevice1.IsEnabled = true;
                        ProgressBarCircleDevice1.Opacity = 1;
                    }
                    else if (activeDevicesList[i].monitor == 2)
                    {
                        ProgressBarCircleDevice2.IsEnabled = true;
                        ProgressBarCircleDevice2.Opacity = 1;
                    }
                    else if (activeDevicesList[i].monitor == 3)
                    {
                        ProgressBarCircleDevice3.IsEnabled = true;
                        ProgressBarCircleDevice3.Opacity = 1;
                    }
                }
            }



        }
        /// <summary>
        /// Runs on a thread-pool thread. Dispatcher.Invoke blocks until the cleanup has finished on
        /// the UI thread. The WMI count stays on the worker thread, which keeps that query off the
        /// UI.
        /// </summary>
        private void backgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;

            // The list is changed on the UI thread, which also reads it on every tick.
            Dispatcher.Invoke(() => cleanConnectedDevicesList(worker, e));
            // Stored in a field because RunWorkerCompleted compares it with the last applied
            // count.
            numberOfMonitors = checkNumberOfMonitors(worker, e);



        }


        /// <summary>
        /// Runs on the UI thread after DoWork, because the worker was started from that thread. It
        /// is safe to touch controls and the shared lists here.
        /// </summary>
        private void backgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {


            // Check if current monitor animations match saved values in activeDevices list
            // Sync monitor animations if that's not the case
            for (int i = 0; i < connectedDevices.Count; i++)
            {
                // Any manager reporting a change triggers a full animation sync, and its flag is
                // cleared so the same change is not replayed on the next tick.
                if (connectedDevices[i].getMonitorStateChanged())
                {
                    syncMonitorAnimations();
                    connectedDevices[i].setMonitorStateChanged(false);

                }

            }

            // Synchronize Monitor information, enable/disable dropdown menu
            if (numberOfMonitors != numberOfMonitorsPrime)
            {
                // Runs only when the count changed since it was last applied, so a steady count
                // costs no UI updates.
                syncMonitorInformation(numberOfMonitors);
            }
        }

        // Function that returns int of how many monitors are connected
        private int checkNumberOfMonitors(BackgroundWorker worker, DoWorkEventArgs e)
        {
            // The collection holds WMI resources until it is disposed.
            using (ManagementObjectCollection monitors = searcher.Get())
            {
                // Count runs the WMI query's enumeration. The using block then releases the
                // collection.
                return monitors.Count;
            }
        }


        /// <summary>
        /// Enables buttons 1 to n for a count n from 1 to 3. For example, going from 3 to 2
        /// monitors disables button 3. A count of 0 or above 3 leaves the buttons as they were, but
        /// the label and the stored count still update.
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

            if (numberOfMonitors != numberOfMonitorsPrime)
            {
                lblConnectedDisplays.Content = "Connected Displays: " + numberOfMonitors;
            }

            // Remembers the applied count so the worker's next result is compared with it.
            numberOfMonitorsPrime = numberOfMonitors;
        }

        /// <summary>
        /// Sets the saved position on every binding for this display. The position text must be an
        /// integer, or int.Parse throws. The list is not saved or refreshed here.
        /// </summary>
        public static void setActiveDevicesListMonitorPosition(string position, uint displayNumber)
        {
            for (int i = 0; i < activeDevicesList.Count; i++)
            {
                if (activeDevicesList[i].monitor == displayNumber)
                {
                    activeDevicesList[i].monitorPosition = int.Parse(position);
                }
            }

        }

        /// <summary>
        /// Finds a bound device that is paired, reported as disconnected, and has no manager, then
        /// starts a new manager for it. Only one device is reconnected per call. break leaves only
        /// the innermost loop, so a later match overwrites the id and display chosen by an earlier
        /// one.
        /// </summary>
        private async Task checkDeviceConnections(DeviceInformationCollection listConnected, DeviceInformationCollection listDisconnected, DeviceInformationCollection listPaired)
        {
            Console.WriteLine("Checking Serialized Connections");
            Console.WriteLine(connectedDevices.Count);

            bool attemptReconnection = false;
            string reconnectionDeviceId = "";
            uint reconnectionDisplayNumber = 0;

            for (int i = 0; i < listDisconnected.Count; i++)
            {
                for (int j = 0; j < listPaired.Count; j++)
                {
                    for (int k = 0; k < activeDevicesList.Count; k++)
                    {
                        // With no managers at all, any bound, paired and disconnected device
                        // qualifies, and no Exists check is needed.
                        if (connectedDevices.Count == 0)
                        {
                            if (listDisconnected[i].Id == listPaired[j].Id && listPaired[j].Id == activeDevicesList[k].deviceId)
                            {
                                Console.WriteLine("Disconnected and Bound Device Found - ID: " + activeDevicesList[k].deviceId);
                                attemptReconnection = true;
                                reconnectionDeviceId = activeDevicesList[k].deviceId;
                                reconnectionDisplayNumber = activeDevicesList[k].monitor;
                                break;
                            }
                        }
                        else
                        {
                            for(int l = 0; l < connectedDevices.Count; l++)
                            {         // Checks which devices have died
                                // A device that any manager holds is left to that manager, even one
                                // the user disconnected.
                                if (listDisconnected[i].Id == listPaired[j].Id && listPaired[j].Id == activeDevicesList[k].deviceId && !connectedDevices.Exists(device => device.getDeviceId() == activeDevicesList[k].deviceId))
                                {
                                    Console.WriteLine("Disconnected and Bound Device Found - ID: " + activeDevicesList[k].deviceId);
                                    attemptReconnection = true;
                                    reconnectionDeviceId = activeDevicesList[k].deviceId;
                                    reconnectionDisplayNumber = activeDevicesList[k].monitor;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // The new manager is kept only if Connect succeeds. On failure nothing is stored, and
            // the next 15-second tick tries again.
            if (attemptReconnection)
            {
                Console.WriteLine("Attempting Device Reconnection");
                DeviceManager reconnectedDevice = new DeviceManager(reconnectionDisplayNumber, reconnectionDeviceId);
                bool connectionSuccessful = await (reconnectedDevice.Connect(reconnectionDeviceId));
                if (connectionSuccessful)
                    connectedDevices.Add(reconnectedDevice);
            }
        }
        /// <summary>
        /// Runs on the UI thread through Dispatcher.InvokeAsync. It first copies each manager's
        /// subscription state into its binding's connected flag, which the tick's battery pass then
        /// shows.
        /// </summary>
        private async void reconnectionTimer_Tick(object sender, EventArgs e)
        {
            Console.WriteLine("Firing Connection Timer");
            // Iterate through activeDevicesList, update connection status on devices
            for (int i = 0; i < activeDevicesList.Count; i++)
            {
                for (int j = 0; j < connectedDevices.Count; j++)
                {
                    // Bindings with no manager keep their last flag. If one id has several
                    // managers, the last one in the list decides.
                    if (activeDevicesList[i].deviceId == connectedDevices[j].getDeviceId())
                        activeDevicesList[i].connected = connectedDevices[j].getSubscribedForNotifications();
                }
            }
            if (connectedDevices.Count < activeDevicesList.Count) // only attempt reconnection for lost connections, not purposely disconnected ones
            {
                // Reconnection timer event
                Console.WriteLine("Firing Connection Timer");
                // Three queries are made: connected devices, paired devices that are currently
                // disconnected, and all paired devices. These are matched in
                // checkDeviceConnections.
                DeviceInformationCollection listConnected = await DeviceInformation.FindAllAsync(BluetoothLEDevice.GetDeviceSelectorFromConnectionStatus(BluetoothConnectionStatus.Connected)); //All devices connected to device, bluetooth connection
                DeviceInformationCollection listDisconnected = await DeviceInformation.FindAllAsync(BluetoothLEDevice.GetDeviceSelectorFromConnectionStatus(BluetoothConnectionStatus.Disconnected)); // All devices that are paired but not connected
                DeviceInformationCollection listPaired = await DeviceInformation.FindAllAsync(BluetoothLEDevice.GetDeviceSelectorFromPairingState(true)); // All devices that are paired, either connected or not
                // Awaited, so a tick's reconnect attempt finishes before this handler returns.
                // Ticks can still overlap, because the timer does not wait for the handler.
                await checkDeviceConnections(listConnected, listDisconnected, listPaired);

            }

        }

        /// <summary>
        /// Plays each button's animation once after its flag is raised. A saved position of 1 or 3
        /// means portrait and turns the button forward, while 0 or 2 means landscape and turns it
        /// back. The flag for display n is orientationChanged[n − 1], and it is cleared after
        /// playing. continue skips the remaining checks for a binding once one has matched.
        /// </summary>
        private void syncMonitorAnimations()
        {
            for (int i = 0; i < activeDevicesList.Count; i++)
            {
                if (activeDevicesList[i].monitorPosition == 1 || activeDevicesList[i].monitorPosition == 3)
                {
                    if (orientationChanged[1] && activeDevicesList[i].monitor == 2)
                    {
                        btnMonitorAnimations("FW", 2);
                        orientationChanged[1] = false;
                        continue;
                    }
                }
                else if (activeDevicesList[i].monitorPosition == 0 || activeDevicesList[i].monitorPosition == 2)
                {
                    if (orientationChanged[1] && activeDevicesList[i].monitor == 2)
                    {
                        btnMonitorAnimations("BW", 2);
                        orientationChanged[1] = false;
                    }
                }

                if (activeDevicesList[i].monitorPosition == 1 || activeDevicesList[i].monitorPosition == 3)
                {
                    if (orientationChanged[0] && activeDevicesList[i].monitor == 1)
                    {
                        btnMonitorAnimations("FW", 1);
                        orientationChanged[0] = false;
                        continue;
                    }
                }
                else if (activeDevicesList[i].monitorPosition == 0 || activeDevicesList[i].monitorPosition == 2)
                {
                    if (orientationChanged[0] && activeDevicesList[i].monitor == 1)
                    {
                        btnMonitorAnimations("BW", 1);
                        orientationChanged[0] = false;
                    }
                }

                if (activeDevicesList[i].monitorPosition == 1 || activeDevicesList[i].monitorPosition == 3)
                {
                    if (orientationChanged[2] && activeDevicesList[i].monitor == 3)
                    {
                        btnMonitorAnimations("FW", 3);
                        orientationChanged[2] = false;
                        continue;
                    }
                }
                else if (activeDevicesList[i].monitorPosition == 0 || activeDevicesList[i].monitorPosition == 2)
                {
                    if (orientationChanged[2] && activeDevicesList[i].monitor == 3)
                    {
                        btnMonitorAnimations("BW", 3);
                        orientationChanged[2] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Any direction other than "FW" or "BW", or any display outside 1 to 3, matches no branch
        /// and plays nothing. Begin starts from the animation's From value, so a repeated forward
        /// call replays the turn from 0 to 90.
        /// </summary>
        private void btnMonitorAnimations(string direction, int monitor)
        {
            if (direction == "FW" && monitor == 1)
            {
                ((Storyboard)this.Resources["btnMonitor1AnimationFW"]).Begin();
            }
            else if (direction == "BW" && monitor == 1)
            {
                ((Storyboard)this.Resources["btnMonitor1AnimationBW"]).Begin();
            }
            else if (direction == "FW" && monitor == 2)
            {
                ((Storyboard)this.Resources["btnMonitor2AnimationFW"]).Begin();
            }
            else if (direction == "BW" && monitor == 2)
            {
                ((Storyboard)this.Resources["btnMonitor2AnimationBW"]).Begin();
            }
            else if (direction == "FW" && monitor == 3)
            {
                ((Storyboard)this.Resources["btnMonitor3AnimationFW"]).Begin();
            }
            else if (direction == "BW" && monitor == 3)
            {
                ((Storyboard)this.Resources["btnMonitor3AnimationBW"]).Begin();

            }
        }
        /// <summary>
        /// The split button's dropdown has two items, Rotate and Off. Each one sets the animation
        /// type and saves the settings.
        /// </summary>
        private void setupAnimationDropdown()
        {
            // Create the StackPanel
            StackPanel stackPanel = new StackPanel();

            // Create the menu items
            MenuItem item1 = new MenuItem();
            item1.Header = "Rotate";
            MenuItem item2 = new MenuItem();
            item2.Header = "Off";

            // Add event handlers
            item1.Click += Rotate_Click;
            item2.Click += Off_Click;

            // Add the menu items to the StackPanel
            stackPanel.Children.Add(item1);
            stackPanel.Children.Add(item2);

            // Set the StackPanel as the split button's dropdown content
            btnSplitButton.DropDownContent = stackPanel;

        }
        /// <summary>
        /// Shows the shared tray icon with a three-second balloon and hides the window from the
        /// taskbar. It installs a new context menu whose only item, Exit, runs the exit handler
        /// with null arguments.
        /// </summary>
        private void createNotificationIcon()
        {
            var contextMenu1 = new WinForms.ContextMenuStrip();
            contextMenu1.Items.Add("Exit", null, (menuSender, menuArgs) => btnExitProgram_Click(null, null));

            notifyIcon.BalloonTipText = "Running in background";
            notifyIcon.Icon = System.Drawing.SystemIcons.Application;
            notifyIcon.BalloonTipTitle = "Jalverel Command Center";
            notifyIcon.Visible = true;
            notifyIcon.ShowBalloonTip(3000);
            ShowInTaskbar = false;

            // The last menu is disposed and the click handler taken off first, so they do not pile up.
            notifyIcon.ContextMenuStrip?.Dispose();
            notifyIcon.ContextMenuStrip = contextMenu1;



            // Removing before adding keeps exactly one Click handler, however many times this
            // method runs.
            notifyIcon.Click -= new EventHandler(NotifyIcon_Click);
            notifyIcon.Click += new EventHandler(NotifyIcon_Click);
        }


        /// <summary>
        /// Because this is an async void handler, an exception thrown while checking, downloading
        /// or applying the update is raised on the UI dispatcher.
        /// </summary>
        private async void btnCheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            //Check for updates
            await UpdateApp();
        }
    }
}
