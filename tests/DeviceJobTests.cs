using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static LS_Configurator.DutData.CommandsCode;
using static LS_Configurator.Tests.MainFormTests;

namespace LS_Configurator.Tests
{
    /// <summary>
    /// MainForm's device jobs against the stand-in sensor, as a user runs them.
    /// </summary>
    public class DeviceJobTests
    {
        static void Click(MainForm form, string button)
        {
            Find<Button>(form, button).PerformClick();
            // DoEvents runs the messages a click leaves queued, so its handlers have finished
            // before the asserts.
            Application.DoEvents();
        }

        [Fact]
        public void ConnectShowsTheSensorsValuesAndDisconnectCloses()
        {
            Dut_Settings settings;
            using (StandIn sensor = new StandIn())
            using (MainForm form = Start(out settings))
            {
                // Setting the filter before connecting means the 9 can only have reached the table
                // through ReadSettings.
                sensor.Ask(SET_FILTER, (byte)9);
                Click(form, "btnConnect");
                Assert.Equal(9, settings.Filter);
                Assert.Equal("1.0", settings.Version);
                Assert.Equal("100234", settings.SN);
                // 19200 is the rate Connect_Click passes to OpenDevice.
                Assert.Equal(19200, settings.Boudrate);
                Assert.True(Find<Button>(form, "btnClear").Enabled);

                Click(form, "btnConnect");
                // The second click disconnects; the caption is the Russian one because Russian is
                // the starting language.
                Assert.Equal("Подключить", Find<Button>(form, "btnConnect").Text);
                // Byte 7 of GET_SETTINGS is the filter, unchanged by connecting and disconnecting.
                Assert.Equal(9, sensor.Ask(GET_SETTINGS)[7]);
            }
        }

        [Fact]
        public void AnEditedAddressReachesTheSensor()
        {
            Dut_Settings settings;
            using (StandIn sensor = new StandIn())
            using (MainForm form = Start(out settings))
            {
                Click(form, "btnConnect");
                // Cell column 1, row 2 holds the Address value; setting it raises the change event
                // that sends SET_ADDRESS.
                settings.Table[1, 2].Value = "7";
                Click(form, "btnConnect");
                Assert.Equal(7, sensor.Ask(GET_SETTINGS)[6]);
            }
        }

        [Fact]
        public void ARefusedOrUnconvertibleValueIsReportedAndReadAgain()
        {
            Dut_Settings settings;
            using (new StandIn())
            using (MainForm form = Start(out settings))
            {
                Click(form, "btnConnect");
                Assert.Single(Dialogs.Answer(() => settings.Table[1, 3].Value = "35", dialog => dialog.Close()));
                Assert.Equal(5, settings.Filter);
                // An empty string does not convert to a byte, so the handler reports it and the
                // reread restores address 1.
                Assert.Single(Dialogs.Answer(() => settings.Table[1, 2].Value = "", dialog => dialog.Close()));
                Assert.Equal(1, settings.Address);
            }
        }

        [Fact]
        public void ClearWithOnlySettingsCheckedKeepsTheCalibration()
        {
            Dut_Settings settings;
            using (StandIn sensor = new StandIn())
            using (MainForm form = Start(out settings))
            {
                sensor.Ask(SET_ADDRESS, (byte)7);
                sensor.Ask(SET_N_BORDER, (byte)DutData.BorderId.MAX, (ushort)1000);
                Click(form, "btnConnect");
                Dialogs.Answer(() => Click(form, "btnClear"), dialog =>
                {
                    Control chTar = dialog.Controls.Find("chTar", true)[0];
                    // OnClick is protected, so reflection calls it to toggle chTar as a user click
                    // would, before OK sends the reset.
                    typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(chTar, new object[] { System.EventArgs.Empty });
                    Find<Button>(dialog, "Ok").PerformClick();
                });
                // The address returns to its reset value 1 while Nmax keeps 1000, so only the
                // settings were cleared.
                Assert.Equal(1, settings.Address);
                Assert.Equal(1000, settings.Nmax);
            }
        }

        [Fact]
        public void LoadWhileConnectedWritesTheFileToTheSensor()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "{ \"Address\": 9, \"Nmin\": 100 }");
            Dut_Settings settings;
            using (StandIn sensor = new StandIn())
            using (MainForm form = Start(out settings))
            {
                Click(form, "btnConnect");
                form.LoadSettings(path);
                Click(form, "btnConnect");
                byte[] data = sensor.Ask(GET_SETTINGS);
                Assert.Equal(9, data[6]);
                // Nmin 100 fits in byte 11, the low byte of Nmin.
                Assert.Equal(100, data[11]);
            }
            File.Delete(path);
        }

        [Fact]
        public void ConnectWithNoSensorReportsAndStaysDisconnected()
        {
            Dut_Settings settings;
            using (MainForm form = Start(out settings))
            {
                // With no sensor registered, OpenDevice throws and exactly one message box
                // appears.
                Assert.Single(Dialogs.Answer(() => Click(form, "btnConnect"), dialog => dialog.Close()));
                Assert.Equal("Подключить", Find<Button>(form, "btnConnect").Text);
                Assert.False(Find<Button>(form, "btnClear").Enabled);
            }
        }
    }
}
