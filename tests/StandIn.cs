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

        public void Dispose()
        {
            process.StandardInput.Close();
            process.WaitForExit();
        }
    }
}
