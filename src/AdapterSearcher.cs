using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace LS_Configurator
{
    /// <summary>
    /// Finds the serial ports of USB adapters by the friendly name Windows keeps for each device
    /// instance under HKLM\SYSTEM\CurrentControlSet\Enum\USB.
    /// </summary>
    class AdapterSearcher
    {
        #region Public Methods

        /// <summary>
        /// Returns the PortName of every instance whose FriendlyName starts with one of the
        /// prefixes; entries of unplugged adapters stay in the registry, so a name may not open.
        /// </summary>
        public string[] ComPortNameFromFriendlyNamePrefix(string[] Prefixes)
        {
            List<string> portNames = new List<string>();

            using (RegistryKey usb = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB"))
            {
                if (usb == null)
                    return portNames.ToArray();

                foreach (string device in usb.GetSubKeyNames())
                    using (RegistryKey deviceKey = usb.OpenSubKey(device))
                        foreach (string instance in deviceKey.GetSubKeyNames())
                            using (RegistryKey instanceKey = deviceKey.OpenSubKey(instance))
                            using (RegistryKey parameters = instanceKey.OpenSubKey("Device Parameters"))
                            {
                                string friendlyName = instanceKey.GetValue("FriendlyName") as string;
                                if (friendlyName == null || parameters == null ||
                                    !Prefixes.Any(prefix => friendlyName.StartsWith(prefix)))
                                    continue;
                                string portName = parameters.GetValue("PortName") as string;
                                if (portName != null)
                                    portNames.Add(portName);
                            }
            }
            return portNames.ToArray();
        }

        #endregion
    }
}
