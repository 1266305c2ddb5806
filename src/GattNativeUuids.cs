namespace Jalverel.Client_v1._0
{
    /// <summary>
    /// SIG-assigned 16-bit service ids that DisplayHelpers names in the log.
    /// </summary>
    public enum GattNativeServiceUuid : ushort
    {
        GenericAccess = 0x1800,
        GenericAttribute = 0x1801,
        DeviceInformation = 0x180A,
        Battery = 0x180F
    }

    /// <summary>
    /// SIG-assigned 16-bit characteristic ids that DisplayHelpers names in the log.
    /// </summary>
    public enum GattNativeCharacteristicUuid : ushort
    {
        DeviceName = 0x2A00,
        Appearance = 0x2A01,
        BatteryLevel = 0x2A19
    }
}
