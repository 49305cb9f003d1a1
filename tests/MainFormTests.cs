/*
 * Runs the real MainForm, one test at a time, and checks it through its controls. Start shows the
 * form, processes pending messages and returns its settings control. The tests then check the
 * settings table's rows and labels, a language switch, and a save-and-load round trip that must
 * report malformed JSON.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LS_Configurator.Tests
{
    public class MainFormTests
    {
        internal static T Find<T>(Form form, string name) where T : Control
        {
            // The true argument searches all nested controls. A missing name throws on [0], and a
            // control of another type throws on the cast.
            return (T)form.Controls.Find(name, true)[0];
        }

        internal static MainForm Start(out Dut_Settings settings)
        {
            MainForm form = new MainForm();
            form.Show();
            // Processes queued window messages so the form finishes showing before its controls
            // are looked up.
            Application.DoEvents();
            settings = Find<Dut_Settings>(form, "settings");
            return form;
        }

        [Fact]
        public void StartShowsTheTwelveRowsInRussianUnderTheTitle()
        {
            Dut_Settings settings;
            using (Start(out settings))
            {
                Assert.Equal(12, settings.Table.RowCount);
                Assert.Equal("Сетевой адрес", settings.Table[0, 2].Value);
                Assert.Equal("Настройки датчика", settings.Controls[0].Text);
            }
        }

        [Fact]
        public void LanguageSwitchRelabelsAndKeepsTheProtocolAndTheCells()
        {
            Dut_Settings settings;
            using (MainForm form = Start(out settings))
            {
                settings.AutoMode = 2;
                settings.SimpleTar = true;
                // The handler runs only after DoEvents pumps the selection change; the asserts
                // below expect English labels with the values and cell types unchanged.
                Find<ComboBox>(form, "cbLanguage").SelectedIndex = 1;
                Application.DoEvents();

                Assert.Equal("Network address", settings.Table[0, 2].Value);
                Assert.Equal("Auto, text", settings.Table[1, 9].Value);
                Assert.Equal(2, settings.AutoMode);
                Assert.IsType<DataGridViewCheckBoxCell>(settings.Table[1, 4]);
                Assert.IsType<DataGridViewComboBoxCell>(settings.Table[1, 9]);
                Assert.False(settings.Table.Rows[5].Visible);
                Assert.True(settings.Table.Rows[10].Visible);
                Assert.Equal("Connect", Find<Button>(form, "btnConnect").Text);
            }
        }

        [Fact]
        public void SavedSettingsLoadBackAndBadJsonIsReported()
        {
            // GetTempFileName creates an empty file and returns its path, so save writes to a file
            // that already exists.
            string path = Path.GetTempFileName();
            Dut_Settings settings;
            using (MainForm form = Start(out settings))
            {
                settings.Boudrate = 57600;
                settings.AutoMode = 1;
                settings.Address = 7;
                form.SaveSettings(path);
                // Different values, so the asserts below prove the load restored the saved ones.
                settings.Boudrate = 1200;
                settings.AutoMode = 0;
                settings.Address = 1;

                form.LoadSettings(path);
                Assert.Equal(57600, settings.Boudrate);
                Assert.Equal(1, settings.AutoMode);
                Assert.Equal(7, settings.Address);

                File.WriteAllText(path, "{ not json");
                // Assert.Single requires exactly one element from Answer, which closes each dialog
                // it is given.
                Assert.Single(Dialogs.Answer(() => form.LoadSettings(path), dialog => dialog.Close()));
                Assert.Equal(7, settings.Address);
            }
            File.Delete(path);
        }
    }
}
