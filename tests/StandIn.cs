using System;
using System.Diagnostics;
using System.IO;

namespace LS_Configurator.Tests
{
    /// <summary>
    /// Runs the stand-in sensor from stubs/ for one test; it is registered once it has printed
    /// its port, and ends when its standard input closes.
    /// </summary>
    sealed class StandIn : IDisposable
    {
        readonly Process process;

        public StandIn()
        {
            process = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sensor.exe"))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            process.StandardOutput.ReadLine();
        }

        /// <summary>
        /// Sends one command through the program's DutData on its own connection and returns the
        /// reply's payload.
        /// </summary>
        public byte[] Ask(DutData.CommandsCode Code, params object[] Data)
        {
            DutData dut = new DutData();
            byte[] reply;
            dut.OpenDevice(19200, "Silicon Labs CP210x USB to UART Bridge");
            dut.SendData(Code, Data);
            dut.GetDataFromData(out reply);
            dut.CloseDevice();
            return reply;
        }

        public void Dispose()
        {
            process.StandardInput.Close();
            process.WaitForExit();
        }
    }
}
