// Stand-in for the sensor's USB serial adapter: a pseudo-terminal pair whose terminal end is
// registered as a CP210x adapter, as Windows would list it, for AdapterSearcher to find.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Sensor
{
    public class Line : IDisposable
    {
        [DllImport("libc")] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern int open(string path, int flags);
        [DllImport("libc")] static extern int close(int fd);
        [DllImport("libc")] static extern int read(int fd, byte[] buffer, int count);
        [DllImport("libc")] static extern int write(int fd, byte[] buffer, int count);
        [DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] static extern int tcsetattr(int fd, int when, byte[] termios);

        const int O_RDWR = 2, O_NOCTTY = 0x100;

        readonly int master, terminal;
        readonly string key;

        public string PortName { get; private set; }

        public Line()
        {
            master = posix_openpt(O_RDWR | O_NOCTTY);
            grantpt(master);
            unlockpt(master);
            PortName = Marshal.PtrToStringAnsi(ptsname(master));
            // Holding the terminal end open keeps the line up between the program's connections,
            // and raw mode passes every byte unchanged.
            terminal = open(PortName, O_RDWR | O_NOCTTY);
            byte[] termios = new byte[256];
            tcgetattr(terminal, termios);
            cfmakeraw(termios);
            tcsetattr(terminal, 0, termios);

            key = @"SYSTEM\CurrentControlSet\Enum\USB\VID_10C4&PID_EA60\" + Process.GetCurrentProcess().Id;
            using (RegistryKey instance = Registry.LocalMachine.CreateSubKey(key))
            using (RegistryKey parameters = instance.CreateSubKey("Device Parameters"))
            {
                instance.SetValue("FriendlyName", "Silicon Labs CP210x USB to UART Bridge (COM" +
                    PortName.Substring(PortName.LastIndexOf('/') + 1) + ")");
                parameters.SetValue("PortName", PortName);
            }
        }

        /// <summary>
        /// Waits for what the program writes; one read takes one frame.
        /// </summary>
        public byte[] Read()
        {
            byte[] buffer = new byte[256];
            int count = read(master, buffer, buffer.Length);
            Array.Resize(ref buffer, Math.Max(count, 0));
            return buffer;
        }

        public void Write(byte[] data)
        {
            write(master, data, data.Length);
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(key);
            close(terminal);
            close(master);
        }
    }
}
