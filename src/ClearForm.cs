/*
 * Shows a borderless, topmost dialog with two picture boxes that act as checkboxes and decide what
 * a caller should clear. Clicking a box flips its flag and shows or hides the check image. The OK
 * and Cancel buttons carry DialogResult values, so ShowDialog returns without extra code. The
 * caller then reads ClearSet and ClearTar, which both start true.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LS_Configurator
{
    public class ClearForm : Form
    {
        #region Fields

        private System.ComponentModel.IContainer components = null;
        private Button Ok;
        private Label label2;
        private Panel panel1;
        private Button button1;
        private Label label1;
        private PictureBox chTar;
        private PictureBox chSet;
        /// <summary>
        /// Both flags start true because InitializeComponent puts the check image on both boxes, so
        /// each flag and its picture must change together.
        /// </summary>
        private bool _clSet = true;
        private bool _clTar = true;

        #endregion

        #region Constructor

        public ClearForm()
        {
            InitializeComponent();

            StartPosition = FormStartPosition.CenterParent;

            // These texts are set after InitializeComponent, so they replace any text that
            // ApplyResources gave the labels.
            label1.Text = LS_Configurator.Properties.WinFormStrings.ClearFormClearText;
            label2.Text = LS_Configurator.Properties.WinFormStrings.ClearFormClearTarirText;
        }

        #endregion

        #region Properties

        public bool ClearSet
        {
            get { return _clSet; }
        }

        public bool ClearTar
        {
            get { return _clTar; }
        } 

        #endregion

        #region Event Handlers

        /// <summary>
        /// Flips the flag and shows the check image only while the flag is true. The sender cast
        /// holds because this handler is wired only to chTar's Click.
        /// </summary>
        private void CheckTar_Click(object sender, EventArgs e)
        {
            _clTar = !_clTar;

            if (_clTar)
                ((PictureBox)sender).Image = Properties.Resources.check;
            else
                ((PictureBox)sender).Image = null;
        }

        /// <summary>
        /// Works like CheckTar_Click but for chSet and _clSet, and its cast holds because it is
        /// wired only to chSet's Click.
        /// </summary>
        private void CheckSet_Click(object sender, EventArgs e)
        {
            _clSet = !_clSet;

            if (_clSet)
                ((PictureBox)sender).Image = Properties.Resources.check;
            else
                ((PictureBox)sender).Image = null;
        }

        #endregion

        #region Private Methods

        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClearForm));
            this.Ok = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.chTar = new System.Windows.Forms.PictureBox();
            this.chSet = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chTar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chSet)).BeginInit();
            this.SuspendLayout();
            // 
            // Ok
            // 
            this.Ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Ok.FlatAppearance.BorderColor = System.Drawing.Color.WhiteSmoke;
            resources.ApplyResources(this.Ok, "Ok");
            this.Ok.Image = global::LS_Configurator.Properties.Resources.Add;
            this.Ok.Name = "Ok";
            this.Ok.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.WhiteSmoke;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.chTar);
            this.panel1.Controls.Add(this.chSet);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.button1);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.Ok);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // chTar
            // 
            this.chTar.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.chTar.Image = global::LS_Configurator.Properties.Resources.check;
            resources.ApplyResources(this.chTar, "chTar");
            this.chTar.Name = "chTar";
            this.chTar.TabStop = false;
            this.chTar.Click += new System.EventHandler(this.CheckTar_Click);
            // 
            // chSet
            // 
            this.chSet.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.chSet.Image = global::LS_Configurator.Properties.Resources.check;
            resources.ApplyResources(this.chSet, "chSet");
            this.chSet.Name = "chSet";
            this.chSet.TabStop = false;
            this.chSet.Click += new System.EventHandler(this.CheckSet_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.FlatAppearance.BorderColor = System.Drawing.Color.WhiteSmoke;
            resources.ApplyResources(this.button1, "button1");
            this.button1.Image = global::LS_Configurator.Properties.Resources._return;
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // ClearForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "ClearForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chTar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chSet)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
