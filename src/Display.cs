using System;

namespace Jalverel.Client_v1._0
{
    /// <summary>
    /// Turns a display, named by its Windows device name such as \\.\DISPLAY2.
    /// </summary>
    public static class Display
    {
        /// <summary>
        /// Windows counts DMDO_90 to DMDO_270 counter-clockwise, and these names count clockwise,
        /// so DEGREES_CW_90 is DMDO_270 and DEGREES_CW_270 (portrait) is DMDO_90.
        /// </summary>
        public enum Orientations
        {
            DEGREES_CW_0 = NativeMethods.DMDO_DEFAULT,
            DEGREES_CW_90 = NativeMethods.DMDO_270,
            DEGREES_CW_180 = NativeMethods.DMDO_180,
            DEGREES_CW_270 = NativeMethods.DMDO_90
        }

        /// <summary>
        /// Applies the orientation to the display's current mode and keeps it in the registry.
        /// Returns whether Windows accepted the change.
        /// </summary>
        public static bool Rotate(string deviceName, Orientations orientation)
        {
            DEVMODE mode = new DEVMODE();
            if (NativeMethods.EnumDisplaySettings(deviceName, NativeMethods.ENUM_CURRENT_SETTINGS, ref mode) == 0)
            {
                Console.WriteLine("No display settings for " + deviceName);
                return false;
            }

            // A turn between landscape and portrait is an odd number of steps, and swaps width and
            // height.
            if ((mode.dmDisplayOrientation + (int)orientation) % 2 == 1)
            {
                int width = mode.dmPelsWidth;
                mode.dmPelsWidth = mode.dmPelsHeight;
                mode.dmPelsHeight = width;
            }
            mode.dmDisplayOrientation = (int)orientation;

            DISP_CHANGE result = NativeMethods.ChangeDisplaySettingsEx(deviceName, ref mode, IntPtr.Zero, DisplaySettingsFlags.CDS_UPDATEREGISTRY, IntPtr.Zero);
            Console.WriteLine("Rotate " + deviceName + ": " + result.ToString());
            return result == DISP_CHANGE.Successful;
        }
    }
}
