using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Jalverel.Client_v1._0
{
    /// <summary>
    /// All known devices live in one file, activeDevices.dat, under JalverelDevices\Devices in
    /// roaming ApplicationData.
    /// </summary>
    [Serializable]
    class DeviceSerialization
    {
        //serialization method
        static public void saveDevice(List<activeDevices> activeDevicesList)
        {
            
            string roamingFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            File.SetAttributes(roamingFolderPath, FileAttributes.Normal);
            System.IO.Directory.CreateDirectory(roamingFolderPath + @"\JalverelDevices\Devices");
            // FileMode.Create replaces the whole file, so the list passed in must hold every
            // device to keep. The file is closed even when writing throws.
            using (Stream stream = File.Open(roamingFolderPath + @"\JalverelDevices\Devices\activeDevices.dat", FileMode.Create))
            {
                DataContractSerializer formatter = new DataContractSerializer(typeof(List<activeDevices>));

                formatter.WriteObject(stream, activeDevicesList);
            }
            
        }

        //deserialization method
        static public List<activeDevices> loadDevice()
        {
            //goes to correct filepath
            string roamingFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            // Returned empty when the file is missing or unreadable; only IO and serialization
            // errors are caught, and others propagate.
            List<activeDevices> activeDevicesList = new List<activeDevices>();
            try
            {
                File.SetAttributes(roamingFolderPath, FileAttributes.Normal);
                using (Stream stream = File.Open(roamingFolderPath + @"\JalverelDevices\Devices\activeDevices.dat", FileMode.Open))
                {
                    DataContractSerializer formatter = new DataContractSerializer(typeof(List<activeDevices>));

                    activeDevicesList = (List<activeDevices>)formatter.ReadObject(stream);
                    for (int i = 0; i < activeDevicesList.Count; i++) 
                    {
                        // Connection state is never restored from disk; every loaded device starts
                        // disconnected until it connects again.
                        activeDevicesList[i].connected = false;
                    }
                    return activeDevicesList;
                }
            }
            catch (IOException)
            {
                //catch file not found error
                //File does not exist so we return empty list. 
                return activeDevicesList;
            }
            catch (SerializationException)
            {
                return activeDevicesList;
            }

        }
    }
}
