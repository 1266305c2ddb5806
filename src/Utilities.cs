using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Storage.Streams;

namespace Jalverel.Client_v1._0
{
    public static class Utilities
    {
        /// <summary>
        /// Converts from standard 128bit UUID to the assigned 32bit UUIDs. Makes it easy to compare services which
        /// devices expose to the standard list.
        /// </summary>
        public static ushort ConvertUuidToShortId(Guid uuid)
        {
            // Get the short Uuid
            byte[] bytes = uuid.ToByteArray();
            // 0000180f-… gives bytes 0F 18, so 0x0F | 0x18 << 8 = 0x180F. The upper 16 bits of the
            // first group are dropped.
            ushort shortUuid = (ushort)(bytes[0] | (bytes[1] << 8));
            return shortUuid;
        }

        public static byte[] ReadBufferToBytes(IBuffer buffer)
        {
            // Sized to buffer.Length, so one ReadBytes call drains the whole buffer.
            byte[] bytes = new byte[buffer.Length];
            using (var dataReader = DataReader.FromBuffer(buffer))
            {
                dataReader.ReadBytes(bytes);
            }
            return bytes;
        }
    }
}
