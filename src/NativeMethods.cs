using System;
using System.Runtime.InteropServices;

namespace Jalverel.Client_v1._0
{
    /// <summary>
    /// user32 display calls. Structs passed by ref must match the native layout field for field.
    /// </summary>
    class NativeMethods
    {
        // These value matches Windows' DMDO_XXX contants
        public const int DMDO_DEFAULT = 0;
        /// <summary>
        /// Each step is 90 degrees, so the value times 90 gives the angle: DMDO_270 = 3 → 270.
        /// </summary>
        public const int DMDO_90 = 1;
        public const int DMDO_180 = 2;
        public const int DMDO_270 = 3;

        /// <summary>
        /// Passed as iModeNum to read the mode in use now instead of a numbered mode from the list.
        /// </summary>
        public const int ENUM_CURRENT_SETTINGS = -1;

        /// <summary>
        /// Ansi selects EnumDisplaySettingsA, so the DEVMODE passed here must use the ANSI layout
        /// with its size field set to that layout's size.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        internal static extern int EnumDisplaySettings(
          // Display device whose graphics mode is to be obtained.
          // If this parameter is NULL, the current display device is used.
          // If this parameter is "\\.\DISPLAYX", the current
          // display device is used.
          string lpszDeviceName,

          // Graphics mode to obtain. The EnumDisplaySettings function obtains 
          // information about one of the display device's graphics modes. 
          // You can obtain information about all a display device's graphics 
          // modes by making a series of calls to EnumDisplaySettings.
          // Set iModeNum to zero to obtain the current mode.
          int iModeNum,

          // Pointer to a DEVMODE structure into which the function 
          // stores information about the specified graphics mode.
          ref DEVMODE lpDevMode
        );

        /// <summary>Get the display device's name given a display device.</summary>
        /// <param name="lpDevice">Device name, NULL or \\.\D:\SOMENUMBER </param>
        /// <param name="iDevNum"></param>
        /// <param name="lpDisplayDevice"></param>
        /// <param name="dwFlags"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        internal static extern bool EnumDisplayDevices(
    string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);


        /// <summary>
        /// Display setting management function that displays the graphics mode of a specified display device.
        /// </summary>
        /// <param name="lpszDeviceName">
        /// Display device whose graphics mode is to be changed. If this parameter is NULL, (unsuitable for TYPE2) 
        /// the default display device is used. If this parameter is "\\.\DISPLAYX", the display device is 
        /// the specifyed by  Windows GDI and this name is stored in the DeviceName member of the corresponding 
        /// DISPLAY_DEVICE structure.
        /// </param>
        /// <param name="lpDevMode">Pointer to DEVMODE structure that describes the mode</param>
        /// <param name="hwnd">Reserved. Must be NULL.</param>
        /// <param name="dwflags">0 or predefined flags</param>
        /// <param name="lParam">If dwflags specifies CDS_VIDEOPARAMETERS, this parameter is a pointer to a VIDEOPARAMETERS structor that specifies new Video Encode settings for the display device. Otherwise, lParam is reserved and must be nzero.</param>
        /// <returns>DISP_CHANGE value</returns>
        [DllImport("user32.dll")]
        internal static extern DISP_CHANGE ChangeDisplaySettingsEx(string lpszDeviceName, ref DEVMODE lpDevMode, 
            nint hwnd, DisplaySettingsFlags dwflags, nint lParam);
    }
}
