namespace Jalverel.Client_v1._0.Data_Structures
{
    /// <summary>
    /// One display attached to the desktop: its Windows device name, the monitor's name and the
    /// EDID serial ("0" when the monitor has none).
    /// </summary>
    public class EDIDInformation
    {
        #region Variable Declaration
        public string displayName { get; set; }
        public string monitorName { get; set; }
        public string serialNumber { get; set; }
        #endregion

        #region Constructor
        public EDIDInformation(string DisplayName, string MonitorName, string SerialNumber)
        {
            displayName = DisplayName;
            monitorName = MonitorName;
            serialNumber = SerialNumber;
        }
        #endregion

        /// <summary>
        /// The short name leaves out the leading '\' and '.', so "\\.\DISPLAY2" shows as "DISPLAY2".
        /// </summary>
        public override string ToString()
        {
            return displayName.TrimStart('\\', '.') + ": " + monitorName;
        }
    }
}
