/*
 * Creates two fake USB device instances under HKLM\SYSTEM\CurrentControlSet\Enum\USB. Only one has
 * a FriendlyName that starts with an accepted prefix. The test checks that only that instance's
 * PortName comes back, and finally deletes both device keys even when an assertion fails.
 */
using Microsoft.Win32;
using Xunit;

namespace LS_Configurator.Tests
{
    public class AdapterSearcherTests
    {
        [Fact]
        public void ReturnsThePortOfAMatchingAdapterOnly()
        {
            const string usb = @"SYSTEM\CurrentControlSet\Enum\USB\";
            using (RegistryKey match = Registry.LocalMachine.CreateSubKey(usb + @"VID_TEST&PID_0001\1"))
            using (RegistryKey other = Registry.LocalMachine.CreateSubKey(usb + @"VID_TEST&PID_0002\1"))
            {
                match.SetValue("FriendlyName", "USB-SERIAL CH340 (COM7)");
                // The search skips an instance that has no Device Parameters subkey, so both
                // instances get one.
                match.CreateSubKey("Device Parameters").SetValue("PortName", "/dev/test-match");
                other.SetValue("FriendlyName", "USB Keyboard");
                other.CreateSubKey("Device Parameters").SetValue("PortName", "/dev/test-other");
            }
            try
            {
                string[] ports = new AdapterSearcher().ComPortNameFromFriendlyNamePrefix(
                    new[] { "Silicon Labs CP210x USB to UART Bridge", "USB-SERIAL CH340" });
                // Contains rather than Equal, because other matching instances in the registry
                // also appear in the result.
                Assert.Contains("/dev/test-match", ports);
                Assert.DoesNotContain("/dev/test-other", ports);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(usb + "VID_TEST&PID_0001");
                Registry.LocalMachine.DeleteSubKeyTree(usb + "VID_TEST&PID_0002");
            }
        }
    }
}
