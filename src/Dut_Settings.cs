/*
 * Shows a device's settings as a two-column name/value grid under a title label, and exposes each
 * setting as a typed property that reads or writes its row through an enum-keyed binding list. A
 * row value change goes from the row's changed event through the list's ItemChanged to
 * Data_ItemChanged, which repaints and, when RiseItemChanged is true, raises SettingsFieldChange
 * with the field Id. After each binding, value cells become check-box or combo-box cells as the
 * row flags ask. The AutoMode and SimpleTar setters also show or hide dependent rows, and
 * UpdateLocal reloads every localized text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.ComponentModel;
using System.Text.RegularExpressions;
using LS_Configurator.Properties;
using Newtonsoft.Json;

namespace LS_Configurator
{
    /// <summary>
    /// With opt-in serialization only the members marked JsonProperty are written, so nothing
    /// inherited from the panel or the grid ends up in the JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    class Dut_Settings : TableLayoutPanel
    {
        /// <summary>
        /// Null until the constructor creates it after its first UpdateLocal call; setters that
        /// touch rows check for that.
        /// </summary>
        public DataGridView Table;
        /// <summary>
        /// Raised with the changed field's SettingsFields value as sender and null arguments.
        /// </summary>
        public event PropertyValueChangedEventHandler SettingsFieldChange;
        public void UpdateLocal()
        {
            // The current protocol index is read before the list texts are replaced, because the
            // AutoMode getter finds the stored text by IndexOf and would not find the old-language
            // text afterwards.
            byte _m = 0;
            _m = AutoMode;
            // The list is static and is also the Protocol row's combo data source, so overwriting
            // entries in place changes the choices shown in every instance.
            _РежимыАвтовыдачи[0] = WinFormStrings.ProtocolOnReq;
            _РежимыАвтовыдачи[1] = WinFormStrings.ProtocolOmniBin;
            _РежимыАвтовыдачи[2] = WinFormStrings.ProtocolOmniSym;
            DataSettings[SettingsFields.Ver].Name = WinFormStrings.SettingsTableVersionHeader; 
            DataSettings[SettingsFields.SN].Name = WinFormStrings.SettingsTableSNHeader; 
            DataSettings[SettingsFields.SN].Name = WinFormStrings.SettingsTableSNHeader; 
            DataSettings[SettingsFields.Address].Name = WinFormStrings.SettingsTableAddressHeader; 
            DataSettings[SettingsFields.Filtration].Name = WinFormStrings.SettingsFiltration; 
            DataSettings[SettingsFields.Extra].Name = WinFormStrings.SettingsSimpleCalib; 
            DataSettings[SettingsFields.Min].Name = WinFormStrings.SettingsNmin; 
            DataSettings[SettingsFields.Max].Name = WinFormStrings.SettingsNmax; 
            DataSettings[SettingsFields.CNT1].Name = WinFormStrings.SettingsCNT1; 
            DataSettings[SettingsFields.CNT2].Name = WinFormStrings.SettingsCNT2; 
            DataSettings[SettingsFields.Protocol].Name = WinFormStrings.SettingsTableProtocolHeader; 
            DataSettings[SettingsFields.RepTime].Name = WinFormStrings.SettingsTableIntervalHeader; 
            DataSettings[SettingsFields.BR].Name = WinFormStrings.SettingsBoudrate; 
            // Raises a Reset list change so the bound grid rereads every row's name and value.
            DataSettings.ResetBindings();
            // The AutoMode and SimpleTar setters use Table, which does not exist yet when the
            // constructor calls this method; writing the saved index back swaps the old-language
            // text for the new, and both hide again the rows that rebinding showed.
            if (Table != null)
            {
                AutoMode = _m;
                SimpleTar = SimpleTar;
            }
            SetLab.Text = WinFormStrings.SettingsTableTitle;
            this.Update();
        }

        /// <summary>
        /// Title shown in the panel's first row above the grid.
        /// </summary>
        Label SetLab = new Label();

        /// <summary>
        /// Rows must stay in SettingsFields order: change events report (int)Id as the list index,
        /// and AutoMode and SimpleTar hide grid rows by that position.
        /// </summary>
        BindingListSearchByName DataSettings = new BindingListSearchByName()
            {
                new SettingsRow(SettingsFields.Ver, WinFormStrings.SettingsTableVersionHeader)
                {ReadOnly = true},
                new SettingsRow(SettingsFields.SN, WinFormStrings.SettingsTableSNHeader)
                {ReadOnly = true},
                new SettingsRow(SettingsFields.Address, WinFormStrings.SettingsTableAddressHeader),
                new SettingsRow(SettingsFields.Filtration, WinFormStrings.SettingsFiltration),
                new SettingsRow(SettingsFields.Extra, WinFormStrings.SettingsSimpleCalib)
                {IsCheck = true},
                new SettingsRow(SettingsFields.Min, WinFormStrings.SettingsNmin),
                new SettingsRow(SettingsFields.Max, WinFormStrings.SettingsNmax),
                new SettingsRow(SettingsFields.CNT1, WinFormStrings.SettingsCNT1),
                new SettingsRow(SettingsFields.CNT2, WinFormStrings.SettingsCNT2),
                new SettingsRow(SettingsFields.Protocol, WinFormStrings.SettingsTableProtocolHeader)
                {List = _РежимыАвтовыдачи},
                new SettingsRow(SettingsFields.RepTime, WinFormStrings.SettingsTableIntervalHeader),
                new SettingsRow(SettingsFields.BR, WinFormStrings.SettingsBoudrate)
                {List = _Бодртейты},
            };

        /// <summary>
        /// UpdateLocal runs before Table exists, so its property writes skip all row work.
        /// RiseItemChanged starts false, so no SettingsFieldChange fires until the owner sets it.
        /// </summary>
        public Dut_Settings()
        {
            UpdateLocal();
            SetLab.Font = new Font("Tahoma", 9, FontStyle.Bold);
            SetLab.AutoSize = true;
            SetLab.Margin = new Padding(1);
            SetLab.TextAlign = ContentAlignment.MiddleLeft;
            Table = new DataGridView();
            Table.DataBindingComplete += Table_DataBindingComplete;
            Table.CellMouseClick += Table_CellMouseClick;
            Table.EditingControlShowing += Table_EditingControlShowing;
            // Editing starts as soon as a cell gets focus, so no double click is needed.
            Table.EditMode = DataGridViewEditMode.EditOnEnter;
            Table.Dock = DockStyle.Fill;
            Table.Margin = new Padding(1);
            Table.BackgroundColor = Color.White;
            Table.AllowUserToResizeRows = false;
            Table.AllowUserToResizeColumns = false;
            Table.AllowUserToAddRows = false;
            Table.ShowEditingIcon = false;
            Table.RowHeadersVisible = false;
            Table.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            Table.CellBorderStyle = DataGridViewCellBorderStyle.Single;
            Table.BorderStyle = BorderStyle.None;
            Table.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            Table.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            Table.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            Table.ColumnHeadersDefaultCellStyle.BackColor = Color.White;
            Table.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            Table.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            Table.ColumnHeadersVisible = false;
            Table.CurrentCellDirtyStateChanged += Table_CurrentCellDirtyStateChanged;
            Table.DefaultCellStyle.SelectionBackColor = Color.Gray;
            // Binding generates one column per browsable SettingsRow property; DataBindingComplete
            // treats column 0 as the name and column 1 as the value.
            Table.DataSource = DataSettings;
            DataSettings.ItemChanged += Data_ItemChanged;
            Table.DataError += Table_DataError;

            this.BackColor = Color.White;
            this.RowCount = 2;
            this.ColumnCount = 1;
            this.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            Controls.Add(this.SetLab, 0, 0);
            Controls.Add(this.Table, 0, 1);
        }

        /// <summary>
        /// Handling the event stops the grid from showing its default error dialog when a value
        /// cannot be shown or converted.
        /// </summary>
        void Table_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            
        }

        /// <summary>
        /// Check-box and combo-box cells otherwise commit only when the cell is left; ending the
        /// edit on the first change pushes the choice into the row at once, so ItemChanged fires
        /// right away. Text cells keep editing until the user leaves them.
        /// </summary>
        void Table_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (Table.IsCurrentCellDirty == true)
                if (Table.CurrentCell.GetType() == typeof(DataGridViewCheckBoxCell) ||
                    Table.CurrentCell.GetType() == typeof(DataGridViewComboBoxCell)) Table.EndEdit();
        }
        
        /// <summary>
        /// Gate for SettingsFieldChange; values written while it is false, such as when filling the
        /// table from a device, raise no event.
        /// </summary>
        public bool RiseItemChanged
        {
            get;
            set;
        }
        /// <summary>
        /// The sender is the SettingsRow whose Value changed, passed through unchanged by the
        /// binding list.
        /// </summary>
        private void Data_ItemChanged(Object sender, EventArgs e)
        {
            Table.Invalidate();
            if (SettingsFieldChange != null && RiseItemChanged)
                SettingsFieldChange(((SettingsRow)sender).Id, null);
        }

        void Table_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            // Grid row i matches DataSettings[i] because the grid follows list order; the int
            // index uses the base list indexer, not the enum one.
            for (int i = 0; i < Table.RowCount; i++)
            {
                Table.Rows[i].Cells[0].ReadOnly = true;
                Table.Rows[i].Cells[1].ReadOnly = DataSettings[i].ReadOnly;
                if (DataSettings[i].IsCheck)
                {
                    DataGridViewCheckBoxCell cb = new DataGridViewCheckBoxCell();
                    cb.FlatStyle = FlatStyle.Standard;
                    cb.Style.BackColor = Color.White;
                    cb.Style.SelectionBackColor = Color.White;
                    // Replacing the cell is needed because generated columns give every row a text
                    // cell.
                    Table[1, i] = cb;
                }

                if (DataSettings[i].IsList)
                {
                    DataGridViewComboBoxCell cb = new DataGridViewComboBoxCell();
                    cb.FlatStyle = FlatStyle.Flat;
                    cb.Style.BackColor = Color.White;
                    // The combo lists the same objects the row stores, so the row's value must be
                    // one of them to display.
                    cb.DataSource = DataSettings[i].List;
                    Table[1, i] = cb;
                }
            }
            Table.Columns[1].HeaderText = WinFormStrings.SettingsValueColumnHeader;
            // Sizes the panel to fit all rows without scrolling: for example 12 rows of 22 pixels
            // and a 14-pixel label give 12*22+14+9 = 287.
            this.Height = Table.Rows[0].Height * Table.RowCount + SetLab.Height + 9;
            Table.Width = this.Width-1;
            for (int i = 0; i < Table.ColumnCount; i++)
                Table.Columns[i].Width = Table.Width / Table.ColumnCount;
        }

        void Table_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Starts editing on click without selecting the cell's whole text.
            Table.BeginEdit(false);
        }

        void Table_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // Only text cells get the key filter; check and combo cells take no typed input.
            if (e.Control.GetType() == typeof(DataGridViewTextBoxEditingControl))
            {
                TextBox tb = (TextBox)e.Control;
                // The grid reuses its editing control, so the handler is taken off before it is
                // added again.
                tb.KeyPress -= tb_NumericKeyPress;
                tb.KeyPress += tb_NumericKeyPress;
            }
            else
                if (e.Control.GetType() == typeof(DataGridViewComboBoxEditingControl))
                {
                    ComboBox cb = (ComboBox)e.Control;
                }
        }
        
        private void tb_NumericKeyPress(object sender, KeyPressEventArgs e)
        {
            // Setting Handled drops the key. Inside the character class \b is backspace, so only
            // digits and backspace pass: typing 5 works, while a minus sign or a decimal point is
            // dropped, so negative or fractional values cannot be typed.
            e.Handled = !Regex.IsMatch(e.KeyChar.ToString(), @"[0-9\b]");
        }

        /// <summary>
        /// The position of each text is the protocol code that AutoMode reads and writes, so
        /// entries must keep their order.
        /// </summary>
        private static List<object> _РежимыАвтовыдачи = new List<object> { WinFormStrings.ProtocolOnReq, WinFormStrings.ProtocolOmniBin, WinFormStrings.ProtocolOmniSym };
        /// <summary>
        /// The position of each rate is the code used by СкоростьПередачи: for example 9600 is code
        /// 3.
        /// </summary>
        private static List<object> _Бодртейты = new List<object> { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
        public byte СкоростьПередачи
        {
            set
            {
                // Codes past the end of the list are ignored and leave the row unchanged.
                if (value < _Бодртейты.Count)
                    DataSettings[SettingsFields.BR].Value = _Бодртейты[value];
            }
            // The list holds boxed ints, so the value is converted to int before IndexOf compares
            // by Equals. A value not in the list gives -1, which the byte cast turns into 255 in
            // the default unchecked context.
            get { return (byte)_Бодртейты.IndexOf(Convert.ToInt32(DataSettings[SettingsFields.BR].Value)); }
        }

        [JsonProperty]
        public int Boudrate
        {
            set
            {
                // Only listed rates are accepted: 14400 is ignored and the row keeps its rate.
                if (_Бодртейты.IndexOf(value) != -1)
                    DataSettings[SettingsFields.BR].Value = value;
            }
            get { return Convert.ToInt32(DataSettings[SettingsFields.BR].Value); }
        }

        [JsonProperty]
        public byte Address
        {
            set { DataSettings[SettingsFields.Address].Value = value; }
            get { return Convert.ToByte(DataSettings[SettingsFields.Address].Value); }
        }

        [JsonProperty]
        public UInt32 CNT1
        {
            set { DataSettings[SettingsFields.CNT1].Value = value; }
            get { return Convert.ToUInt32(DataSettings[SettingsFields.CNT1].Value); }
        }

        [JsonProperty]
        public UInt32 CNT2
        {
            set { DataSettings[SettingsFields.CNT2].Value = value; }
            get { return Convert.ToUInt32(DataSettings[SettingsFields.CNT2].Value); }
        }

        [JsonProperty]
        public byte AutoMode
        {
            set
            {
                // Out-of-range codes fall back to 0: a value of 5 selects the first protocol and
                // hides RepTime.
                if (value >= _РежимыАвтовыдачи.Count)
                    value = 0;
                DataSettings[SettingsFields.Protocol].Value = _РежимыАвтовыдачи[value];
                // The value is stored first so the getter below sees the new mode; the RepTime
                // row is shown only for modes other than 0, and rows exist only after binding.
                if (Table.Rows.Count > 0)
                    if (AutoMode == 0)
                    {
                        Table.Rows[(int)SettingsFields.RepTime].Visible = false;
                    }
                    else
                    {
                        Table.Rows[(int)SettingsFields.RepTime].Visible = true;
                    }
            }
            // The getter finds the stored text's position in the list, so it depends on that text
            // still being in the list.
            get { return Convert.ToByte(_РежимыАвтовыдачи.IndexOf(DataSettings[SettingsFields.Protocol].Value)); }
        }

        [JsonProperty]
        public byte Filter
        {
            set
            {
                // Clamped only on this path: 35 becomes 20, while a value typed into the grid goes
                // straight to the row and is not limited here.
                if (value > 20)
                    value = 20;
                DataSettings[SettingsFields.Filtration].Value = value;
            }
            get { return Convert.ToByte(DataSettings[SettingsFields.Filtration].Value); }
        }

        [JsonProperty]
        public UInt16 Nmax
        {
            set { DataSettings[SettingsFields.Max].Value = value; }
            get { return Convert.ToUInt16(DataSettings[SettingsFields.Max].Value); }
        }

        [JsonProperty]
        public UInt16 Nmin
        {
            set { DataSettings[SettingsFields.Min].Value = value; }
            get { return Convert.ToUInt16(DataSettings[SettingsFields.Min].Value); }
        }

        [JsonProperty]
        public string Version
        {
            set { DataSettings[SettingsFields.Ver].Value = value; }
            // The version and serial rows are read-only in the grid, so only this setter changes
            // them.
            get { return (string)DataSettings[SettingsFields.Ver].Value; }
        }

        [JsonProperty]
        public string SN
        {
            set { DataSettings[SettingsFields.SN].Value = value; }
            get { return (string)DataSettings[SettingsFields.SN].Value; }
        }
        
        [JsonProperty]
        public byte AutoTime
        {
            // Held in the RepTime row, which the grid shows only while AutoMode is not 0.
            set { DataSettings[SettingsFields.RepTime].Value = value; }
            get { return Convert.ToByte(DataSettings[SettingsFields.RepTime].Value); }
        }

        [JsonProperty]
        public bool SimpleTar
        {
            set 
            {
                // The value is stored before the rows are toggled, and row visibility changes only
                // once the grid has rows.
                DataSettings[SettingsFields.Extra].Value = value;
                if (Table.Rows.Count > 0)
                    if (Convert.ToBoolean(DataSettings[SettingsFields.Extra].Value))
                    {
                        // The Min, Max, CNT1 and CNT2 rows are hidden while the check box is set.
                        Table.Rows[(int)SettingsFields.CNT1].Visible = false;
                        Table.Rows[(int)SettingsFields.CNT2].Visible = false;
                        Table.Rows[(int)SettingsFields.Max].Visible = false;
                        Table.Rows[(int)SettingsFields.Min].Visible = false;
                    }
                    else
                    {
                        Table.Rows[(int)SettingsFields.CNT1].Visible = true;
                        Table.Rows[(int)SettingsFields.CNT2].Visible = true;
                        Table.Rows[(int)SettingsFields.Max].Visible = true;
                        Table.Rows[(int)SettingsFields.Min].Visible = true;
                    }
            }
            // Starts false because IsCheck sets the backing value to false when the row is built.
            get { return Convert.ToBoolean(DataSettings[SettingsFields.Extra].Value); }
        }
        /// <summary>
        /// Each member's numeric value is both its position in DataSettings and its grid row index,
        /// so a new member needs a row at the same position.
        /// </summary>
        public enum SettingsFields
        {
            Ver,
            SN,
            Address,
            Filtration,
            Extra,
            Min,
            Max,
            CNT1,
            CNT2,
            Protocol,
            RepTime,
            BR
        }

        /// <summary>
        /// Binding list that adds lookup by SettingsFields and forwards every row's changed event
        /// as ItemChanged.
        /// </summary>
        private class BindingListSearchByName : BindingList<Dut_Settings.SettingsRow>
        {
            public int IndexOf(Dut_Settings.SettingsFields param)
            {
                // Linear scan by Id; an absent Id gives -1, which the enum indexer then passes to
                // the base indexer, where it is out of range.
                for (int i = 0; i < Count; i++)
                    if (this[i].Id == param)
                        return i;
                return -1;
            }

            public event EventHandler ItemChanged;

            protected override void InsertItem(int index, Dut_Settings.SettingsRow item)
            {
                // The collection initializer's Add calls go through InsertItem, so every row in
                // DataSettings is subscribed.
                item.changed += BindingListSearchByName_changed;
                base.InsertItem(index, item);
            }

            void BindingListSearchByName_changed(object sender, ListChangedEventArgs e)
            {
                if (ItemChanged != null)
                    ItemChanged(sender, null);
            }

            public Dut_Settings.SettingsRow this[Dut_Settings.SettingsFields id]
            {
                get { return this[IndexOf(id)]; }
                // Copies only Value from the given row, so the grid keeps the same bound row
                // object.
                set { this[IndexOf(id)].Value = value.Value;
                }
            }
        }

        /// <summary>
        /// Only Name and Value are browsable, so they are the grid's two columns; their blank
        /// display names hide the header texts.
        /// </summary>
        private class SettingsRow
        {
            object _v;
            public event ListChangedEventHandler changed;

            [DisplayName(" ")] public string Name { get; set; }
            [DisplayName(" ")]
            public object Value
            {
                get { return _v; }
                set
                {
                    // This compares object references, so a boxed number counts as a change on
                    // every assignment, even with an equal value.
                    if (_v != value)
                    {
                        _v = value;
                        if (changed != null)
                            changed(this, new ListChangedEventArgs(ListChangedType.ItemChanged, (int)this.Id, TypeDescriptor.GetProperties(this)["Value"]));
                    }
                }
            }
            [Browsable(false)]
            public bool IsList { get; set; }

            bool _c;

            [Browsable(false)]
            public bool IsCheck { get { return _c; } set { _c = value; if (_c) this._v = false; } }
            List<object> _l;

            [Browsable(false)]
            public List<object> List 
            {
                get { return _l; }
                set
                {
                    _l = value;
                    if (value != null)
                    {
                        // A row whose value is not among the choices takes the first one: the baud
                        // row starts at 1200 and the protocol row at its first text.
                        if (_l.IndexOf(Value) == -1) Value = _l[0];
                        this.IsList = true;
                    }
                    else IsList = false;
                }
            }

            [Browsable(false)]
            public bool ReadOnly { get; set; }

            [Browsable(false)]
            public Dut_Settings.SettingsFields Id { get; internal set; }

            /// <summary>
            /// Object initializer settings such as ReadOnly, IsCheck and List run after this body
            /// and override its defaults.
            /// </summary>
            public SettingsRow(Dut_Settings.SettingsFields _id, string _name)
                : base()
            {
                ReadOnly = false;
                IsList = false;
                IsCheck = false;
                Name = _name;
                Id = _id;
            }
        }
    }
}
