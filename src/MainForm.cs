/*
 * Connects to the sensor through a USB serial adapter, shows its settings in a Dut_Settings table
 * and writes each edited field back as one command whose reply is checked. Connect opens the port
 * through DutData and calls ReadSettings. ReadSettings fills the table with RiseItemChanged false,
 * and sets it true only after both replies are parsed. Settings_SettingsFieldChange then turns the
 * changed field into a command through Send. A failed read closes the port through Disconnect, and
 * UpdateButtons keeps the captions and the Clear button in step with the port. Settings can also
 * be saved to and loaded from JSON files.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using LS_Configurator.Properties;
using Newtonsoft.Json;

namespace LS_Configurator
{
    /// <summary>
    /// Main window: the sensor's settings table under a row of buttons for the device, the
    /// settings file and the language.
    /// </summary>
    public class MainForm : Form
    {
        #region Fields

        private System.ComponentModel.IContainer components = null;
        private FlowLayoutPanel buttons;
        private Button btnConnect;
        private Button btnClear;
        private Button btnSave;
        private Button btnLoad;
        private ComboBox cbLanguage;
        /// <summary>
        /// Table control whose SettingsFieldChange event carries each edit to the sensor.
        /// ReadSettings and Disconnect switch that event off through RiseItemChanged.
        /// </summary>
        private Dut_Settings settings;
        /// <summary>
        /// One DutData for the life of the form; its IsPortOpen decides whether the connect button
        /// connects or disconnects, and whether Clear is enabled.
        /// </summary>
        private DutData dut = new DutData();

        #endregion

        #region Constructor

        public MainForm()
        {
            // Russian is the neutral language and the first entry of the language list, whatever
            // the system's culture is.
            WinFormStrings.Culture = new CultureInfo("ru");
            InitializeComponent();
            // InitializeComponent gives the buttons no text, so their captions come only from
            // here, in the culture set above.
            UpdateButtons();
        }

        #endregion

        #region Event Handlers

        private void Connect_Click(object sender, EventArgs e)
        {
            // The same button connects and disconnects, depending on whether the port is open.
            if (dut.IsPortOpen)
            {
                Disconnect();
                return;
            }
            try
            {
                // Opens at 19200 baud; the two strings name the adapters to look for.
                dut.OpenDevice(19200, "Silicon Labs CP210x USB to UART Bridge", "USB-SERIAL CH340");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message);
                // Returning skips ReadSettings, so after a failed open the button keeps its
                // connect caption and Clear stays disabled.
                return;
            }
            ReadSettings();
        }

        private void Clear_Click(object sender, EventArgs e)
        {
            using (ClearForm dialog = new ClearForm())
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                try
                {
                    // Two payload bytes, one for each choice made in the dialog.
                    Send(DutData.CommandsCode.RESET_SETTINGS, Convert.ToByte(dialog.ClearSet), Convert.ToByte(dialog.ClearTar));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message);
                }
            }
            // Reached only after OK, and also after a failed reset, so the table then shows what
            // the sensor kept.
            ReadSettings();
        }

        /// <summary>
        /// Sends the edited row to the sensor; a refused value, or one that does not convert, is
        /// reported and the table is read again, so that it shows what the sensor holds.
        /// </summary>
        private void Settings_SettingsFieldChange(object sender, PropertyValueChangedEventArgs e)
        {
            try
            {
                // The table raises the event with the changed field as sender, so the cast picks
                // the command; a field with no case sends nothing.
                switch ((Dut_Settings.SettingsFields)sender)
                {
                    case Dut_Settings.SettingsFields.Address:
                        Send(DutData.CommandsCode.SET_ADDRESS, settings.Address);
                        break;
                    case Dut_Settings.SettingsFields.Filtration:
                        Send(DutData.CommandsCode.SET_FILTER, settings.Filter);
                        break;
                    case Dut_Settings.SettingsFields.Extra:
                        Send(DutData.CommandsCode.SET_EXTRA, Convert.ToByte(settings.SimpleTar));
                        break;
                    case Dut_Settings.SettingsFields.Min:
                        // The payload is the border id byte, then the ushort in little-endian
                        // order: Nmin 1000 goes out as E8 03.
                        Send(DutData.CommandsCode.SET_N_BORDER, (byte)DutData.BorderId.MIN, settings.Nmin);
                        break;
                    case Dut_Settings.SettingsFields.Max:
                        Send(DutData.CommandsCode.SET_N_BORDER, (byte)DutData.BorderId.MAX, settings.Nmax);
                        break;
                    case Dut_Settings.SettingsFields.CNT1:
                    case Dut_Settings.SettingsFields.CNT2:
                        // Both counters go in one command, so changing either one resends the
                        // current pair.
                        Send(DutData.CommandsCode.SET_CNT_EMUL, settings.CNT1, settings.CNT2);
                        break;
                    case Dut_Settings.SettingsFields.Protocol:
                        Send(DutData.CommandsCode.SET_PROTOCOL, settings.AutoMode);
                        break;
                    case Dut_Settings.SettingsFields.RepTime:
                        Send(DutData.CommandsCode.SET_REP_INTERVAL, settings.AutoTime);
                        break;
                    case Dut_Settings.SettingsFields.BR:
                        Send(DutData.CommandsCode.SET_RATE, settings.СкоростьПередачи);
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message);
                // Rereading puts back the value that the sensor still holds, in place of the one
                // typed.
                ReadSettings();
            }
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            dut.CloseDevice();
        }

        private void Language_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 gives Russian; any other index gives English.
            WinFormStrings.Culture = new CultureInfo(cbLanguage.SelectedIndex == 0 ? "ru" : "en");
            settings.UpdateLocal();
            // Rebinding rebuilds the check box and list cells that Mono's ResetBindings leaves
            // as text, and shows every row; AutoMode and SimpleTar hide theirs again.
            object list = settings.Table.DataSource;
            settings.Table.DataSource = null;
            settings.Table.DataSource = list;
            settings.AutoMode = settings.AutoMode;
            settings.SimpleTar = settings.SimpleTar;
            // Button captions are redrawn in the new language.
            UpdateButtons();
        }

        private void Save_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog() { Filter = "JSON|*.json" })
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    SaveSettings(dialog.FileName);
        }

        private void Load_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog() { Filter = "JSON|*.json" })
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    LoadSettings(dialog.FileName);
        }

        #endregion

        #region Private Methods

        internal void SaveSettings(string FileName)
        {
            // A file error is not caught here and reaches the caller.
            File.WriteAllText(FileName, JsonConvert.SerializeObject(settings, Formatting.Indented));
        }

        internal void LoadSettings(string FileName)
        {
            try
            {
                // PopulateObject sets only the properties present in the file. A file holding just
                // Address and Nmin leaves every other field as it was.
                JsonConvert.PopulateObject(File.ReadAllText(FileName), settings);
            }
            catch (JsonException ex)
            {
                // Only JSON errors are caught; a missing or unreadable file throws to the caller.
                // After a JSON error the sensor is still reread when connected.
                MessageBox.Show(this, ex.Message);
            }
            // The loaded values went to the sensor through the change events.
            if (dut.IsPortOpen)
                ReadSettings();
        }

        /// <summary>
        /// Fills the table from GET_SETTINGS and GET_EXTRA; edits go to the sensor only once the
        /// table is full. An error shows its message and leaves the program disconnected.
        /// </summary>
        private void ReadSettings()
        {
            byte[] data;
            // With events off, the values read back are not sent to the sensor again as edits.
            settings.RiseItemChanged = false;
            try
            {
                dut.SendReuest(DutData.CommandsCode.GET_SETTINGS);
                dut.GetDataFromData(out data);
                // Two bytes give the version, for example 1 and 0 become "1.0".
                settings.Version = data[0] + "." + data[1];
                // The reply holds the version in bytes 0–1, SN in 2–5, then address, filter,
                // protocol, interval and rate in 6–10, Nmin in 11–12, Nmax in 13–14, CNT1 in 15–18
                // and CNT2 in 19–22. BitConverter reads these in the host's byte order. A reply
                // shorter than 23 bytes throws and ends in Disconnect.
                settings.SN = BitConverter.ToUInt32(data, 2).ToString();
                settings.Address = data[6];
                settings.Filter = data[7];
                settings.AutoMode = data[8];
                settings.AutoTime = data[9];
                settings.СкоростьПередачи = data[10];
                settings.Nmin = BitConverter.ToUInt16(data, 11);
                settings.Nmax = BitConverter.ToUInt16(data, 13);
                settings.CNT1 = BitConverter.ToUInt32(data, 15);
                settings.CNT2 = BitConverter.ToUInt32(data, 19);
                dut.SendReuest(DutData.CommandsCode.GET_EXTRA);
                dut.GetDataFromData(out data);
                // Any nonzero byte counts as true.
                settings.SimpleTar = data[0] != 0;
                // Reached only when both replies have been parsed, so a table that is only partly
                // filled never sends edits.
                settings.RiseItemChanged = true;
            }
            catch (Exception ex)
            {
                Disconnect();
                MessageBox.Show(this, ex.Message);
            }
            // Runs on both paths, so the captions match the port after success or failure.
            UpdateButtons();
        }

        /// <summary>
        /// Sends one command and reads its reply; throws when the sensor answers ERROR.
        /// </summary>
        private void Send(DutData.CommandsCode Code, params object[] Data)
        {
            byte[] reply;
            dut.SendData(Code, Data);
            dut.GetDataFromData(out reply);
            // Only the ERROR code counts as a refusal; any other first byte is taken as success.
            // Timeouts and CRC errors from GetDataFromData also reach the caller.
            if (reply[0] == (byte)DutData.ErrorCode.ERROR)
                throw new Exception(WinFormStrings.ErrorMsgWrite);
        }

        private void Disconnect()
        {
            // Events go off before the port closes, so edits made while disconnected are not sent.
            settings.RiseItemChanged = false;
            dut.CloseDevice();
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            btnConnect.Text = dut.IsPortOpen ? WinFormStrings.MainFormDisconnect : WinFormStrings.MainFormConnect;
            btnClear.Text = WinFormStrings.MainFormClear;
            // Clear needs an open port.
            btnClear.Enabled = dut.IsPortOpen;
            btnSave.Text = WinFormStrings.MainFormSave;
            btnLoad.Text = WinFormStrings.MainFormLoad;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.buttons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnConnect = new System.Windows.Forms.Button();
            this.btnClear = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnLoad = new System.Windows.Forms.Button();
            this.cbLanguage = new System.Windows.Forms.ComboBox();
            this.settings = new LS_Configurator.Dut_Settings();
            this.buttons.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttons
            // 
            this.buttons.AutoSize = true;
            this.buttons.Controls.Add(this.btnConnect);
            this.buttons.Controls.Add(this.btnClear);
            this.buttons.Controls.Add(this.btnSave);
            this.buttons.Controls.Add(this.btnLoad);
            this.buttons.Controls.Add(this.cbLanguage);
            this.buttons.Dock = System.Windows.Forms.DockStyle.Top;
            this.buttons.Name = "buttons";
            // 
            // btnConnect
            // 
            this.btnConnect.AutoSize = true;
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Click += new System.EventHandler(this.Connect_Click);
            // 
            // btnClear
            // 
            this.btnClear.AutoSize = true;
            this.btnClear.Name = "btnClear";
            this.btnClear.Click += new System.EventHandler(this.Clear_Click);
            // 
            // btnSave
            // 
            this.btnSave.AutoSize = true;
            this.btnSave.Name = "btnSave";
            this.btnSave.Click += new System.EventHandler(this.Save_Click);
            // 
            // btnLoad
            // 
            this.btnLoad.AutoSize = true;
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Click += new System.EventHandler(this.Load_Click);
            // 
            // cbLanguage
            // 
            this.cbLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLanguage.Items.AddRange(new object[] { "Русский", "English" });
            this.cbLanguage.Name = "cbLanguage";
            this.cbLanguage.SelectedIndex = 0;
            this.cbLanguage.SelectedIndexChanged += new System.EventHandler(this.Language_SelectedIndexChanged);
            // 
            // settings
            // 
            this.settings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.settings.Name = "settings";
            this.settings.SettingsFieldChange += new System.Windows.Forms.PropertyValueChangedEventHandler(this.Settings_SettingsFieldChange);
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(520, 380);
            this.Controls.Add(this.settings);
            this.Controls.Add(this.buttons);
            this.Name = "MainForm";
            this.Text = "LS_Configurator";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.buttons.ResumeLayout(false);
            this.buttons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
