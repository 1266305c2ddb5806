using System.Runtime.InteropServices;

namespace Jalverel.Client_v1._0
{
    /// <summary>
    /// DEVMODEA as EnumDisplaySettingsA and ChangeDisplaySettingsExA take it: the ANSI layout, 156
    /// bytes, with dmSize set to that size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DEVMODE
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmDeviceName;
        public short dmSpecVersion;
        public short dmDriverVersion;
        public short dmSize;
        public short dmDriverExtra;
        public int dmFields;
        public int dmPositionX;
        public int dmPositionY;
        public int dmDisplayOrientation;
        public int dmDisplayFixedOutput;
        public short dmColor;
        public short dmDuplex;
        public short dmYResolution;
        public short dmTTOption;
        public short dmCollate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmFormName;
        public short dmLogPixels;
        public int dmBitsPerPel;
        public int dmPelsWidth;
        public int dmPelsHeight;
        public int dmDisplayFlags;
        public int dmDisplayFrequency;
        public int dmICMMethod;
        public int dmICMIntent;
        public int dmMediaType;
        public int dmDitherType;
        public int dmReserved1;
        public int dmReserved2;
        public int dmPanningWidth;
        public int dmPanningHeight;

        public DEVMODE()
        {
            dmSize = (short)Marshal.SizeOf<DEVMODE>();
        }
    }

    /// <summary>
    /// DISPLAY_DEVICEA as EnumDisplayDevicesA takes it: the ANSI layout, 424 bytes, with cb set to
    /// that size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DISPLAY_DEVICE
    {
        public int cb;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceString;
        public int StateFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceKey;

        public DISPLAY_DEVICE()
        {
            cb = Marshal.SizeOf<DISPLAY_DEVICE>();
        }
    }

    /// <summary>
    /// ChangeDisplaySettingsEx's result; every other value is a failure.
    /// </summary>
    public enum DISP_CHANGE
    {
        Successful = 0
    }

    /// <summary>
    /// CDS_UPDATEREGISTRY applies the mode now and keeps it in the registry.
    /// </summary>
    [System.Flags]
    public enum DisplaySettingsFlags
    {
        CDS_UPDATEREGISTRY = 0x00000001
    }
}
