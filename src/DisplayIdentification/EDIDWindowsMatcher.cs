using System;
using System.Collections.Generic;
using System.Text;
using Jalverel.Client_v1._0.Data_Structures;
using Microsoft.Win32;

namespace Jalverel.Client_v1._0.DisplayIdentification
{
    /// <summary>
    /// Lists the displays attached to the desktop with the serial and name from each monitor's
    /// EDID, so that a binding can follow its display when the DISPLAYn number changes.
    /// </summary>
    public class EDIDWindowsMatcher
    {
        private const int DISPLAY_DEVICE_ATTACHED_TO_DESKTOP = 0x1;
        private const uint EDD_GET_DEVICE_INTERFACE_NAME = 0x1;

        public List<EDIDInformation> searchDisplays()
        {
            List<EDIDInformation> displays = new List<EDIDInformation>();
            DISPLAY_DEVICE adapter = new DISPLAY_DEVICE();
            for (uint i = 0; NativeMethods.EnumDisplayDevices(null, i, ref adapter, 0); i++)
            {
                if ((adapter.StateFlags & DISPLAY_DEVICE_ATTACHED_TO_DESKTOP) == 0)
                {
                    continue;
                }
                // The monitor's DeviceID reads \\?\DISPLAY#<model>#<instance>#{...}, and its EDID
                // is kept under Enum\DISPLAY\<model>\<instance>.
                DISPLAY_DEVICE monitor = new DISPLAY_DEVICE();
                byte[] edid = null;
                if (NativeMethods.EnumDisplayDevices(adapter.DeviceName, 0, ref monitor, EDD_GET_DEVICE_INTERFACE_NAME))
                {
                    string[] parts = monitor.DeviceID.Split('#');
                    if (parts.Length > 2)
                    {
                        edid = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\DISPLAY\" + parts[1] + "\\" + parts[2] + @"\Device Parameters", "EDID", null) as byte[];
                    }
                }
                displays.Add(readEDID(adapter.DeviceName, edid, monitor.DeviceString));
            }
            return displays;
        }

        /// <summary>
        /// Returns null when no attached display reports that serial.
        /// </summary>
        public string matchSerialToDisplay(string serialNumber)
        {
            foreach (EDIDInformation display in searchDisplays())
            {
                if (display.serialNumber == serialNumber)
                {
                    return display.displayName;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns "0" when the display has no serial or is not attached.
        /// </summary>
        public string matchDisplayToSerial(string displayName)
        {
            foreach (EDIDInformation display in searchDisplays())
            {
                if (display.displayName == displayName)
                {
                    return display.serialNumber;
                }
            }
            return "0";
        }

        /// <summary>
        /// In the 128-byte base block, the four 18-byte descriptors start at 54, 72, 90 and 108. One
        /// that starts 00 00 00 is a display descriptor: byte 3 is its tag (0xFF serial text, 0xFC
        /// monitor name) and bytes 5 to 17 its text, ended by 0x0A. Without a serial text the
        /// 32-bit number at bytes 12 to 15 is the serial, and "0" when that is 0 too.
        /// </summary>
        internal static EDIDInformation readEDID(string displayName, byte[] edid, string defaultMonitorName)
        {
            string serialText = null;
            string monitorName = null;
            uint serialNumber = 0;
            if (edid != null && edid.Length >= 128)
            {
                serialNumber = BitConverter.ToUInt32(edid, 12);
                for (int offset = 54; offset <= 108; offset += 18)
                {
                    if (edid[offset] != 0 || edid[offset + 1] != 0 || edid[offset + 2] != 0)
                    {
                        continue;
                    }
                    string text = Encoding.ASCII.GetString(edid, offset + 5, 13).Split('\n')[0].Trim();
                    if (edid[offset + 3] == 0xFF)
                    {
                        serialText = text;
                    }
                    else if (edid[offset + 3] == 0xFC)
                    {
                        monitorName = text;
                    }
                }
            }
            string serial = serialText ?? (serialNumber != 0 ? serialNumber.ToString() : "0");
            return new EDIDInformation(displayName, monitorName ?? defaultMonitorName, serial);
        }
    }
}
