/*
 * These tests cover three things: saved display bindings, the bound-device text, and how an EDID
 * gives a display its name and serial. Each test that touches files first takes a RoamingFolder,
 * so DeviceSerialization writes and reads only inside a fresh temporary folder. The EDID test
 * builds 128-byte blocks by hand and passes them straight to readEDID, so no real monitor or
 * registry is needed.
 */
using System.Collections.Generic;
using System.IO;
using Jalverel.Client_v1._0.DisplayIdentification;
using Xunit;

namespace Jalverel.Client_v1._0.Tests
{
    public class BindingTests
    {
        /// <summary>
        /// The part after the '-' is the address that the bound-device text shows as the ID, as the
        /// assertions below expect.
        /// </summary>
        private const string sensorId = "BluetoothLE#BluetoothLE00:1a:7d:da:71:13-c4:3b:5a:11:22:33";

        [Fact]
        public void bindingsAreKeptWithTheirDisplaySerialsAndLoadDisconnected()
        {
            using RoamingFolder roaming = new RoamingFolder();
            // Both bindings are saved as connected, but the test expects them to load as
            // disconnected. The second binding carries serial "0", the value a display without a
            // serial gets.
            DeviceSerialization.saveDevice(new List<activeDevices>
            {
                new activeDevices("Jalverel Sensor A", sensorId, 1, @"\\.\DISPLAY1", 0, true, "CN0ABC123"),
                new activeDevices("Jalverel Sensor B", sensorId + "b", 3, @"\\.\DISPLAY2", 0, true, "0")
            });

            List<activeDevices> loaded = DeviceSerialization.loadDevice();

            Assert.Equal(2, loaded.Count);
            Assert.Equal(("Jalverel Sensor A", sensorId, 1, @"\\.\DISPLAY1", "CN0ABC123", false),
                (loaded[0].deviceName, loaded[0].deviceId, loaded[0].monitorPosition, loaded[0].monitor, loaded[0].serialNumber, loaded[0].connected));
            Assert.Equal(("Jalverel Sensor B", sensorId + "b", 3, @"\\.\DISPLAY2", "0", false),
                (loaded[1].deviceName, loaded[1].deviceId, loaded[1].monitorPosition, loaded[1].monitor, loaded[1].serialNumber, loaded[1].connected));
        }

        [Fact]
        public void noBindingsFileOrAnotherFileLoadsNoBindings()
        {
            using RoamingFolder roaming = new RoamingFolder();
            Assert.Empty(DeviceSerialization.loadDevice());

            // The program joins the path with '\' on every system.
            DeviceSerialization.saveDevice(new List<activeDevices>());
            // This overwrites the bindings file just saved with XML of another shape, and the test
            // expects an empty list, not an exception.
            File.WriteAllText(roaming.Path + @"\JalverelDevices\Devices\activeDevices.dat", "<settings/>");

            Assert.Empty(DeviceSerialization.loadDevice());
        }

        [Fact]
        public void boundDeviceTextNamesPositionStatusIdAndDisplay()
        {
            activeDevices device = new activeDevices("Jalverel Sensor", sensorId, 0, @"\\.\DISPLAY2", 0, true, "0");
            // The index is monitorPosition, so 0 to 3 pick these texts in order.
            string[] positions = { "Landscape", "Portrait", "Landscape (Flipped)", "Portrait (Flipped)" };
            for (int position = 0; position < positions.Length; position++)
            {
                device.monitorPosition = position;
                Assert.Equal("\nName: Jalverel Sensor\nID: c4:3b:5a:11:22:33\nStatus: Connected\nPosition: " + positions[position] + "\nBound Display: \\\\.\\DISPLAY2\n", device.ToString());
            }

            // Position 4 is outside 0 to 3 and is expected to give an empty position text.
            device.monitorPosition = 4;
            device.connected = false;
            Assert.Equal("\nName: Jalverel Sensor\nID: c4:3b:5a:11:22:33\nStatus: Disconnected\nPosition: \nBound Display: \\\\.\\DISPLAY2\n", device.ToString());
        }

        /// <summary>
        /// A display is bound by the serial that its EDID gives: the serial text, else the number
        /// at bytes 12 to 15, else "0".
        /// </summary>
        [Fact]
        public void displaySerialFollowsTheEDIDRules()
        {
            byte[] edid = new byte[128];
            // BitConverter reads bytes 12 to 15 as little-endian, so 39 30 00 00 is 0x3039, which
            // is 12345.
            edid[12] = 0x39; edid[13] = 0x30;
            // The descriptor's first three bytes are still zero, so it counts as a display
            // descriptor. Its text stops at '\n', which leaves the name "DELL U2415".
            descriptor(edid, 72, 0xFC, "DELL U2415\n  ");
            Assert.Equal(("DISPLAY1: DELL U2415", "12345"), text(EDIDWindowsMatcher.readEDID(@"\\.\DISPLAY1", edid, "Generic PnP Monitor")));

            // A serial text at 90 takes precedence over the number 12345 from bytes 12 to 15.
            descriptor(edid, 90, 0xFF, "CN0ABC123\n   ");
            Assert.Equal(("DISPLAY1: DELL U2415", "CN0ABC123"), text(EDIDWindowsMatcher.readEDID(@"\\.\DISPLAY1", edid, "Generic PnP Monitor")));

            // A descriptor that does not start 00 00 00 is a timing, not a serial.
            byte[] timing = new byte[128];
            descriptor(timing, 54, 0xFF, "NOT A SERIAL\n");
            // Here bytes 12 to 15 are zero, so no number serial exists either, and the name falls
            // back to the given default.
            timing[54] = 0x3A;
            Assert.Equal(("DISPLAY2: Generic PnP Monitor", "0"), text(EDIDWindowsMatcher.readEDID(@"\\.\DISPLAY2", timing, "Generic PnP Monitor")));
            // A null EDID skips the parsing and gives the same default name and "0".
            Assert.Equal(("DISPLAY2: Generic PnP Monitor", "0"), text(EDIDWindowsMatcher.readEDID(@"\\.\DISPLAY2", null, "Generic PnP Monitor")));
        }

        private static void descriptor(byte[] edid, int offset, byte tag, string text)
        {
            // Bytes offset to offset+2 stay as they are, zero in a new array. Each text passed in
            // is 13 bytes long, which fills bytes 5 to 17 of the 18-byte descriptor exactly.
            edid[offset + 3] = tag;
            System.Text.Encoding.ASCII.GetBytes(text).CopyTo(edid, offset + 5);
        }

        private static (string, string) text(Data_Structures.EDIDInformation display)
        {
            // Pairs the short name and monitor name with the serial, so each assertion checks all
            // three at once.
            return (display.ToString(), display.serialNumber);
        }
    }
}
