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
        private Dut_Settings settings;
        private DutData dut = new DutData();

        #endregion

        #region Constructor

        public MainForm()
        {
            // Russian is the neutral language and the first entry of the language list, whatever
            // the system's culture is.
            WinFormStrings.Culture = new CultureInfo("ru");
            InitializeComponent();
            UpdateButtons();
        }

        #endregion

        #region Event Handlers

        private void Language_SelectedIndexChanged(object sender, EventArgs e)
        {
            WinFormStrings.Culture = new CultureInfo(cbLanguage.SelectedIndex == 0 ? "ru" : "en");
            settings.UpdateLocal();
            // Rebinding rebuilds the check box and list cells that Mono's ResetBindings leaves
            // as text, and shows every row; AutoMode and SimpleTar hide theirs again.
            object list = settings.Table.DataSource;
            settings.Table.DataSource = null;
            settings.Table.DataSource = list;
            settings.AutoMode = settings.AutoMode;
            settings.SimpleTar = settings.SimpleTar;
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
            File.WriteAllText(FileName, JsonConvert.SerializeObject(settings, Formatting.Indented));
        }

        internal void LoadSettings(string FileName)
        {
            try
            {
                JsonConvert.PopulateObject(File.ReadAllText(FileName), settings);
            }
            catch (JsonException ex)
            {
                MessageBox.Show(this, ex.Message);
            }
        }

        private void UpdateButtons()
        {
            btnConnect.Text = dut.IsPortOpen ? WinFormStrings.MainFormDisconnect : WinFormStrings.MainFormConnect;
            btnClear.Text = WinFormStrings.MainFormClear;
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
            // 
            // btnClear
            // 
            this.btnClear.AutoSize = true;
            this.btnClear.Name = "btnClear";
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
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(520, 380);
            this.Controls.Add(this.settings);
            this.Controls.Add(this.buttons);
            this.Name = "MainForm";
            this.Text = "LS_Configurator";
            this.buttons.ResumeLayout(false);
            this.buttons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
