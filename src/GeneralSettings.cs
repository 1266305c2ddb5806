/*
 * Holds five user preferences in memory, reads them from disk when constructed and writes them
 * back only when saveSettings is called. Each value goes to its own DataContractSerializer file
 * under JalverelDevices\Settings in roaming ApplicationData. Every read falls back to the field's
 * current value, so a field keeps its default until a readable file replaces it. Getters and
 * setters touch only the fields, so a change reaches disk only after a later saveSettings call.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Jalverel.Client_v1._0
{
    /// <summary>
    /// Each setting is kept in its own file under JalverelDevices\Settings in roaming
    /// ApplicationData; the constructor loads them straight away.
    /// </summary>
    public class GeneralSettings
    {
        #region Variable Declaration
        /// <summary>
        /// These true defaults hold until a saved file replaces them; a missing or unreadable file
        /// keeps them, so a first run starts with them on.
        /// </summary>
        private bool startWithWindows = true;
        private bool notifications = true;
        /// <summary>
        /// Starts at 0 until AnimationType.dat supplies a saved value.
        /// </summary>
        private int animationType;
        /// <summary>
        /// These two start false, unlike the two settings above.
        /// </summary>
        private bool minimizeToSystemTray;
        private bool autoCheckUpdates;
        #endregion

        #region Constructor
        public GeneralSettings() 
        {
            // Loading here means a new instance already holds the saved values; it reads five
            // files on every construction.
            loadSettings();
        }
        #endregion

        #region File Handling
        /// <summary>
        /// Writes run in a fixed order inside one try, so the first failed write stops the rest and
        /// the exception is swallowed; the caller gets no sign of it.
        /// </summary>
        public void saveSettings() 
        {
            try 
            {
                //General Settings
                serializer("\\StartWithWindows.dat", ref startWithWindows);
                // The ref argument only lets the generic type T be inferred; serializer reads the
                // field and never assigns it.
                serializer("\\AnimationType.dat", ref animationType);
                serializer("\\Notifications.dat", ref notifications);
                serializer("\\MinimizeToTray.dat", ref minimizeToSystemTray);
                serializer("\\AutoCheckUpdates.dat", ref autoCheckUpdates);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Each read falls back to the value held so far on its own, so one bad file does not
        /// affect the others.
        /// </summary>
        public void loadSettings() 
        {
            try 
            {
                // A missing Notifications.dat, for example, leaves notifications at its current
                // value, which is true on a first run.
                startWithWindows = deSerializer("\\StartWithWindows.dat", startWithWindows);
                animationType = deSerializer("\\AnimationType.dat", animationType);
                notifications = deSerializer("\\Notifications.dat", notifications);
                minimizeToSystemTray = deSerializer("\\MinimizeToTray.dat", minimizeToSystemTray);
                autoCheckUpdates = deSerializer("\\AutoCheckUpdates.dat", autoCheckUpdates);
            }
            catch (Exception) { }
            
        }

        //file handling methods
        private void serializer<T>(string fileLocation, ref T property) 
        {
            string roamingFolderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            File.SetAttributes(roamingFolderPath, FileAttributes.Normal);
            // CreateDirectory creates any missing folders and does nothing when the folder already
            // exists.
            System.IO.Directory.CreateDirectory(roamingFolderPath + @"\JalverelDevices\Settings");

            // fileLocation is appended with no separator, so it must begin with a backslash:
            // "\\AnimationType.dat" gives ...\JalverelDevices\Settings\AnimationType.dat.
            // FileMode.Create truncates an existing file, so it holds only the newest value.
            Stream stream = File.Open(roamingFolderPath + @"\JalverelDevices\Settings" + fileLocation, FileMode.Create);
            // The serializer is built for T, so deSerializer must read the file back with the same
            // type.
            DataContractSerializer formatter = new DataContractSerializer(typeof(T));

            formatter.WriteObject(stream, property);

            stream.Close();
        }

        /// <summary>
        /// Returns fallback for any exception, including a missing file, and only logs it to the
        /// console.
        /// </summary>
        private T deSerializer<T>(string fileLocation, T fallback) 
        {
            string roamingFolderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            try
            {

                File.SetAttributes(roamingFolderPath, FileAttributes.Normal);
                // Creating the folder on read means even a first load leaves an empty Settings
                // folder behind.
                System.IO.Directory.CreateDirectory(roamingFolderPath + @"\JalverelDevices\Settings");

                using (Stream stream = File.Open(roamingFolderPath + @"\JalverelDevices\Settings" + fileLocation, FileMode.Open))
                {
                    DataContractSerializer formatter = new DataContractSerializer(typeof(T));

                    // A file holding a different type fails this cast, which lands in the catch
                    // and returns fallback.
                    return (T)formatter.ReadObject(stream);
                }
            }
            catch (Exception e) 
            {
                Console.WriteLine(e);
                return fallback;
            }
            
        }
        #endregion

        #region Accessor Functions
        /// <summary>
        /// Getters return the in-memory values, which can differ from the files until saveSettings
        /// runs.
        /// </summary>
        public bool getStartWithWindows() {
            return startWithWindows;
        }

        public int getAnimationType() {
            return animationType;
        }

        public bool getNotifications() {
            return notifications;
        }
        
        public bool getMinimizeToTray()
        {
            return this.minimizeToSystemTray;
        }

        public bool getAutoCheckUpdates()
        {
            return this.autoCheckUpdates;
        }
        #endregion

        #region Mutator Functions
        /// <summary>
        /// Setters change only the field; nothing is written until saveSettings.
        /// </summary>
        public void setStartWithWindows(bool StartWithWindows) {
            this.startWithWindows = StartWithWindows;
        }

        public void setAnimationType(int AnimationType) {
           this.animationType = AnimationType;    
        }

        public void setNotifications(bool Notifications) {
          this.notifications = Notifications;  
        }

        public void setMinimizeToTray(bool MinimizeToTray)
        {
            this.minimizeToSystemTray = MinimizeToTray;
        }

        public void setAutoCheckUpdates(bool AutoCheckUpdates)
        {
            this.autoCheckUpdates = AutoCheckUpdates;
        }

        #endregion

        public override string ToString()
        {
            // Includes only three of the five settings; minimize-to-tray and auto-update checking
            // are not shown.
            return "Notifications: " + notifications.ToString() + " Start with Windows: " + startWithWindows.ToString() + " Animation Type: " + animationType.ToString() ;
        }
    }
}
