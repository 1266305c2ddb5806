using System;

namespace Jalverel.Client_v1._0
{
    /// <summary>
    /// Names come from the short-ID enums only for SIG-format UUIDs that the enums hold; TryParse
    /// takes any number, so IsDefined checks it. Any other UUID falls back to its description or
    /// full string.
    /// </summary>
    public static class DisplayHelpers
    {
        public static string GetServiceName(Windows.Devices.Bluetooth.GenericAttributeProfile.GattDeviceService service)
        {
            if (IsSigDefinedUuid(service.Uuid))
            {
                GattNativeServiceUuid value;
                if (Enum.TryParse(Utilities.ConvertUuidToShortId(service.Uuid).ToString(), out value) && Enum.IsDefined(value))
                {
                    return value.ToString();
                }
            }
            return service.Uuid.ToString();
        }

        public static string GetCharacteristicName(Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic characteristic)
        {
            if (IsSigDefinedUuid(characteristic.Uuid))
            {
                GattNativeCharacteristicUuid value;
                if (Enum.TryParse(Utilities.ConvertUuidToShortId(characteristic.Uuid).ToString(), out value) && Enum.IsDefined(value))
                {
                    return value.ToString();
                }
            }
            // Use the characteristic description if one exists
            if (!string.IsNullOrEmpty(characteristic.UserDescription))
            {
                return characteristic.UserDescription;
            }

            return characteristic.Uuid.ToString();
        }

        /// <summary>
        /// Determines whether the Uuid is of the SIG-defined format.
        /// </summary>
        /// <returns>true iff Uuid is of SIG-defined format 0000xxxx-0000-1000-8000-00805f9b34fb.</returns>
        private static bool IsSigDefinedUuid(Guid uuid)
        {
            Guid strippedUuid = new Guid("00000000-0000-1000-8000-00805F9B34FB");
            // ToByteArray stores the first group little-endian, so bytes 0 and 1 hold the xxxx
            // digits; 0000180f-… starts 0F 18. Zeroing them matches the base UUID only if bytes 2
            // and 3 were already zero.
            byte[] bytes = uuid.ToByteArray();

            bytes[0] = 0;
            bytes[1] = 0;

            return new Guid(bytes) == strippedUuid;
        }
    }
}
