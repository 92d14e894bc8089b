/*
 * Settings dialog that loads saved instrument, network, serial-port and measurement options from
 * the shared AppSettings into its controls, and writes them back. The constructor fills the combo
 * boxes and selects saved devices, and SettingForm_Load fills everything else and starts a
 * one-second serial-port watch. Combo-box and Save-button handlers write single values into the
 * settings object as the user edits. SettingForm_FormClosing copies the rest of the controls back
 * and calls ConfigManager.Instance.Save, so every close path persists. The Switch Test tab drives
 * the switching controller directly from the chosen resistor, mode, probe and device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.IO.Ports;

namespace SMU_Auto_Cailbration
{
    public class SettingForm : Form
    {
        /// <summary>
        /// Optional controller passed in by the caller; ResistanceButton_Click refuses to switch
        /// when it is null or not connected, so the dialog still opens without switching hardware.
        /// </summary>
        private readonly SMU_Auto_Cailbration.Switching.SwitchController _switch;
        public SettingForm(SMU_Auto_Cailbration.Switching.SwitchController switchController = null)
        {
            _switch = switchController;
            InitializeComponent();
            // NPLC items must be added before the device index is set on the next lines. Setting
            // SelectedIndex fires DeviceSelectComboBox_SelectedIndexChanged, which sets
            // NPLCSelectComboBox.SelectedIndex from the settings, and that would fail on an empty
            // list.
            DeviceSelectComboBox.Items.AddRange(DeviceSelectRange);
            NPLCSelectComboBox.Items.AddRange(NPLCSelectRange);
            // This assignment runs the handler wired in InitializeComponent. The handler loads the
            // GPIB address and NPLC index and writes SelectDeviceIndex and Device straight back
            // into the settings.
            DeviceSelectComboBox.SelectedIndex = setting.SelectDeviceIndex;

            DeviceSelectCurrentComboBox.Items.AddRange(DeviceSelectCurrent);
            NPLCSelectCurrentComboBox.Items.AddRange(NPLCSelectCurrentRange);
            DeviceSelectCurrentComboBox.SelectedIndex = setting.SelectDeviceCurrentIndex;

            DeviceSelectAUXComboBox.Items.AddRange(DeviceSelectAUX);
            NPLCSelectAUXComboBox.Items.AddRange(NPLCSelectAUXRange);
            // Unlike the voltage and current Save buttons, this one's Click is wired here rather
            // than in InitializeComponent.
            SettingSaveAUXButton.Click += (sender, e) => SettingSaveAUXButton_Click(sender, e);

            TcpNPLCCombox.Items.AddRange(Main.NplcValues);
            BPSComboBox.Items.AddRange(BaudRates);
            // Re-reads the system port list each time the list opens, keeping the current choice
            // if that port still exists.
            ComportComboBox.DropDown += (s, e) => RefreshComPorts(ComportComboBox.SelectedItem?.ToString());
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so the constructor and every
        /// handler read and write this one settings instance, fetched once when the form is built.
        /// </summary>
        private readonly AppSettings setting = ConfigManager.Instance.Settings;
        /// <summary>
        /// Created in SettingForm_Load and stopped, disposed and cleared in
        /// SettingForm_FormClosing.
        /// </summary>
        Timer _portWatchTimer;
        /// <summary>
        /// The last port list seen by PortWatchTimer_Tick, compared on each tick to spot plugged or
        /// removed adapters.
        /// </summary>
        string[] _knownPorts = Array.Empty<string>();
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Settings store list positions rather than text for these lists, so reordering or
        /// inserting items changes which entry a saved index selects.
        /// </summary>
        public static string[] DeviceSelectRange = { "keysight 3458A", "keithley 2000" };
        public static string[] DeviceSelectCurrent = { "keithley 6487", "keithley 6517B" };
        public static string[] DeviceSelectAUX = { "keithley 2450" };
        /// <summary>
        /// The fallback index 1 used in SettingForm_Load selects "1" in these NPLC lists.
        /// </summary>
        public static string[] NPLCSelectRange = { "0.1", "1", "10", "100" };
        public static string[] NPLCSelectCurrentRange = { "0.1", "1", "10", "100" };
        public static string[] NPLCSelectAUXRange = { "0.1", "1", "10", "100" };
        public static int nplcindex;
        /// <summary>
        /// Contains "9600", the default that SelectBaudRate picks when no rate was saved.
        /// </summary>
        public static string[] BaudRates = { "4800", "9600", "19200", "38400", "57600", "115200" };

        private void SettingForm_Load(object sender, EventArgs e)
        {
            TcpIpTextBox.Text = setting.TcpIp;
            TcpPortTextBox.Text = setting.Port;
            SwitchingIpTextBox.Text = setting.SwitchIp;
            SwitchingPortTextBox.Text = setting.SwitchPort;
            // The port list is filled and the saved port selected before the known-port snapshot
            // on the following line. The first timer tick then compares against the same list and
            // does not rebuild it.
            RefreshComPorts(setting.SensorPortName);
            SelectBaudRate(setting.SensorBaudRate);
            _knownPorts = System.IO.Ports.SerialPort.GetPortNames();

            // Polls every 1000 ms on the UI thread, because this is the Windows Forms Timer and
            // its Tick handler may touch controls directly.
            _portWatchTimer = new Timer { Interval = 1000 };
            _portWatchTimer.Tick += PortWatchTimer_Tick;
            _portWatchTimer.Start();

            // GPIB Aux
            GpibAddressAUXTextBox.Text = setting.GpibAddress_Aux;
            // There is only one AUX device entry, so index 0 is always selected and the saved
            // DeviceAux is not consulted here.
            DeviceSelectAUXComboBox.SelectedIndex = 0;
            // A stored index outside 0..3, such as -1 from an empty selection or 7 from an edited
            // file, falls back to index 1.
            NPLCSelectAUXComboBox.SelectedIndex = (setting.NplcIndex_Aux >= 0 && setting.NplcIndex_Aux < NPLCSelectAUXRange.Length) ? setting.NplcIndex_Aux : 1;

            // The same range guard as above, checked against Main.NplcValues, whose length decides
            // the valid range.
            TcpNPLCCombox.SelectedIndex = (setting.SmuNplcIndex >= 0 && setting.SmuNplcIndex < Main.NplcValues.Length) ? setting.SmuNplcIndex : 1;

            // These check boxes and the high-accuracy group are hidden in InitializeComponent, but
            // their values are still loaded here and saved on close, so the stored flags are kept
            // unchanged.
            MEASCheckBox.Checked = setting.UseMeasCommands;
            checkBox1.Checked = setting.UseNewLimitSequence;
            checkBox2.Checked = setting.UseLimitDacsBeforeOutputOn;
            LimitTestCheckBox.Checked = setting.LimitTestOppositeFromValue;

            // 6517B high-accuracy 범위 (NPLC 10)
            HighAccuracy200pCheckBox.Checked = Get6517HighAccuracy("200pA");
            HighAccuracy2nCheckBox.Checked = Get6517HighAccuracy("2nA");
            HighAccuracy20nCheckBox.Checked = Get6517HighAccuracy("20nA");
            HighAccuracy100nCheckBox.Checked = Get6517HighAccuracy("100nA");
            HighAccuracy1uCheckBox.Checked = Get6517HighAccuracy("1uA");
            HighAccuracy10uCheckBox.Checked = Get6517HighAccuracy("10uA");
            HighAccuracy100uCheckBox.Checked = Get6517HighAccuracy("100uA");

            // 6517B Range ( Auto / Manual )
            radioButton6517BAutoON.Checked = setting.Use6517AutoRange;
            // Both radios are set explicitly so that exactly one is checked even when the saved
            // flag is false.
            radioButton6517BAutoOFF.Checked = !setting.Use6517AutoRange;

            // Manual 일 때 사용하는 범위
            Select6517RangeRadio(setting.Range6517);


            checkBoxSource200pA.Checked = setting.SwapPlusMinusSource200pA;
            checkBoxSource2nA.Checked = setting.SwapPlusMinusSource2nA;
        }

        /// <summary>
        /// Returns true only when the dictionary exists, has the key and stores true. A null
        /// dictionary, a missing key or false all read as unchecked.
        /// </summary>
        private bool Get6517HighAccuracy(string range)
        {
            return setting.HighAccuracy6517 != null
                && setting.HighAccuracy6517.TryGetValue(range, out var v) && v;
        }

        /// <summary>
        /// Any unrecognised or null value, such as "2A" or an empty string, checks the 10mA radio.
        /// The value stored on the next close then becomes "10mA".
        /// </summary>
        private void Select6517RangeRadio(string value)
        {
            switch (value)
            {
                case "None": radioButtonNone.Checked = true; break;
                case "1A": radioButton1A.Checked = true; break;
                case "100mA": radioButton100mA.Checked = true; break;
                case "10mA": radioButton10mA.Checked = true; break;
                case "1mA": radioButton1mA.Checked = true; break;
                case "100uA": radioButton100uA.Checked = true; break;
                case "10uA": radioButton10uA.Checked = true; break;
                case "1uA": radioButton1uA.Checked = true; break;
                case "100nA": radioButton100nA.Checked = true; break;
                default: radioButton10mA.Checked = true; break;
            }
        }

        /// <summary>
        /// Checks the radios in a fixed order and returns the first checked one. With none checked
        /// it keeps the previously stored range, or returns "10mA" if that is null or empty.
        /// </summary>
        private string Get6517RangeSelection()
        {
            if (radioButtonNone.Checked) return "None";
            if (radioButton1A.Checked) return "1A";
            if (radioButton100mA.Checked) return "100mA";
            if (radioButton10mA.Checked) return "10mA";
            if (radioButton1mA.Checked) return "1mA";
            if (radioButton100uA.Checked) return "100uA";
            if (radioButton10uA.Checked) return "10uA";
            if (radioButton1uA.Checked) return "1uA";
            if (radioButton100nA.Checked) return "100nA";
            return string.IsNullOrEmpty(setting.Range6517) ? "10mA" : setting.Range6517;
        }

        /// <summary>
        /// Rebuilds the port list between BeginUpdate and EndUpdate so it redraws once. It then
        /// keeps preferredPort if still present, otherwise takes the first port, otherwise clears
        /// the selection. Example: preferred "COM3" with ports {COM1, COM4} selects COM1.
        /// </summary>
        void RefreshComPorts(string preferredPort)
        {
            var ports = System.IO.Ports.SerialPort.GetPortNames();
            ComportComboBox.BeginUpdate();
            ComportComboBox.Items.Clear();
            ComportComboBox.Items.AddRange(ports);
            ComportComboBox.EndUpdate();

            if (!string.IsNullOrEmpty(preferredPort) && ComportComboBox.Items.Contains(preferredPort))
                ComportComboBox.SelectedItem = preferredPort;
            else if (ComportComboBox.Items.Count > 0)
                ComportComboBox.SelectedIndex = 0;
            else
                ComportComboBox.SelectedIndex = -1;
        }

        void PortWatchTimer_Tick(object sender, EventArgs e)
        {
            // Skips the tick while the list is open, so the items are not replaced under the
            // user's pointer; the check repeats on the next tick.
            if (ComportComboBox.DroppedDown) return;

            var ports = System.IO.Ports.SerialPort.GetPortNames();
            // SequenceEqual is order-sensitive, so the same ports returned in a different order
            // also count as a change and trigger a rebuild.
            if (ports.SequenceEqual(_knownPorts)) return;

            var newlyAdded = ports.Except(_knownPorts).ToArray();
            // The current choice is captured before the rebuild so RefreshComPorts can restore it
            // if that port survived.
            var selected = ComportComboBox.SelectedItem?.ToString();
            _knownPorts = ports;

            RefreshComPorts(selected);
            if (ComportComboBox.SelectedIndex == -1 && newlyAdded.Length > 0)
                ComportComboBox.SelectedItem = newlyAdded[0];
        }

        /// <summary>
        /// Empty or null selects 9600. A saved rate not in BaudRates, e.g. "230400", is appended as
        /// an extra item so the stored value survives and is saved back unchanged.
        /// </summary>
        void SelectBaudRate(string baudRate)
        {
            if (string.IsNullOrEmpty(baudRate))
            {
                BPSComboBox.SelectedItem = "9600";
                return;
            }

            if (!BPSComboBox.Items.Contains(baudRate))
                BPSComboBox.Items.Add(baudRate);
            BPSComboBox.SelectedItem = baudRate;
        }

        private void SettingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The watch timer is stopped first so no Tick rebuilds the port list while values are
            // being read back.
            if (_portWatchTimer != null)
            {
                _portWatchTimer.Stop();
                _portWatchTimer.Dispose();
                _portWatchTimer = null;
            }

            setting.TcpIp = TcpIpTextBox.Text;
            setting.Port = TcpPortTextBox.Text;

            setting.SwitchIp = SwitchingIpTextBox.Text;
            setting.SwitchPort = SwitchingPortTextBox.Text;

            // With no port or rate selected, an empty string is stored rather than null.
            setting.SensorPortName = ComportComboBox.SelectedItem?.ToString() ?? "";
            setting.SensorBaudRate = BPSComboBox.SelectedItem?.ToString() ?? "";

            // SmuNplcIndex is left unchanged when nothing is selected (index -1), so a later load
            // does not have to fall back.
            if (TcpNPLCCombox.SelectedIndex >= 0)
                setting.SmuNplcIndex = TcpNPLCCombox.SelectedIndex;

            setting.UseMeasCommands = MEASCheckBox.Checked;
            setting.UseNewLimitSequence = checkBox1.Checked;
            setting.UseLimitDacsBeforeOutputOn = checkBox2.Checked;
            setting.LimitTestOppositeFromValue = LimitTestCheckBox.Checked;

            // 6517B settings
            if (setting.HighAccuracy6517 == null)
                setting.HighAccuracy6517 = new Dictionary<string, bool>();
            setting.HighAccuracy6517["200pA"] = HighAccuracy200pCheckBox.Checked;
            setting.HighAccuracy6517["2nA"] = HighAccuracy2nCheckBox.Checked;
            setting.HighAccuracy6517["20nA"] = HighAccuracy20nCheckBox.Checked;
            setting.HighAccuracy6517["100nA"] = HighAccuracy100nCheckBox.Checked;
            setting.HighAccuracy6517["1uA"] = HighAccuracy1uCheckBox.Checked;
            setting.HighAccuracy6517["10uA"] = HighAccuracy10uCheckBox.Checked;
            setting.HighAccuracy6517["100uA"] = HighAccuracy100uCheckBox.Checked;

            setting.Use6517AutoRange = radioButton6517BAutoON.Checked;
            setting.Range6517 = Get6517RangeSelection();

            setting.SwapPlusMinusSource200pA = checkBoxSource200pA.Checked;
            setting.SwapPlusMinusSource2nA = checkBoxSource2nA.Checked;

            // This is the only call in this form that writes settings to storage. Values set by
            // the Save buttons and the combo handlers also reach storage here.
            ConfigManager.Instance.Save();
            // Set during closing so a caller using ShowDialog sees OK for any close, including the
            // window's close button.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Both device choices load the same GpibAddress_Voltage and NplcIndex_Voltage, so
        /// switching devices does not swap addresses.
        /// </summary>
        public void DeviceSelectComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            string selectedDevice = DeviceSelectComboBox.SelectedItem.ToString();
            GpibAddressTextBox.Text = setting.GpibAddress_Voltage;
            // Assigning the index also fires NPLCSelectComboBox_SelectedIndexChanged, which writes
            // the same value back to NplcIndex_Voltage.
            NPLCSelectComboBox.SelectedIndex = setting.NplcIndex_Voltage;
            setting.SelectDeviceIndex = DeviceSelectComboBox.SelectedIndex;         // Auto Save
            setting.Device = selectedDevice;                                        // Auto Save

        }

        /// <summary>
        /// The low-current counterpart of the handler above, reading and writing the _Current
        /// settings and storing the device text in DeviceCurrnet.
        /// </summary>
        public void DeviceSelectCurrentComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            string selectedDeviceCurrent = DeviceSelectCurrentComboBox.SelectedItem.ToString();
            GpibAddressCurrentTextBox.Text = setting.GpibAddress_Current;
            NPLCSelectCurrentComboBox.SelectedIndex = setting.NplcIndex_Current;
            setting.SelectDeviceCurrentIndex = DeviceSelectCurrentComboBox.SelectedIndex; 
            setting.DeviceCurrnet = selectedDeviceCurrent;                                
        }

        /// <summary>
        /// Stores the new index as soon as it changes, without waiting for Save or close.
        /// </summary>
        public void NPLCSelectComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            setting.NplcIndex_Voltage = NPLCSelectComboBox.SelectedIndex;
        }

        public void NPLCSelectCurrentComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            setting.NplcIndex_Current = NPLCSelectCurrentComboBox.SelectedIndex;
        }


        /// <summary>
        /// The GPIB address is copied into the settings only here. SettingForm_FormClosing does not
        /// read GpibAddressTextBox, so an edit without pressing Save is dropped.
        /// </summary>
        private void SettingSaveButton_Click(object sender, EventArgs e)
        {
            setting.NplcIndex_Voltage = NPLCSelectComboBox.SelectedIndex;
            setting.GpibAddress_Voltage = GpibAddressTextBox.Text;
        }

        /// <summary>
        /// As with the voltage Save button, the current GPIB address is stored only here and
        /// persisted when the form closes.
        /// </summary>
        private void SettingSaveCurrentButton_Click(object sender, EventArgs e)
        {
            setting.NplcIndex_Current = NPLCSelectCurrentComboBox.SelectedIndex;
            setting.GpibAddress_Current = GpibAddressCurrentTextBox.Text;
        }

        /// <summary>
        /// Stores the AUX address and NPLC index. The device name is written only when an item is
        /// selected, otherwise the stored DeviceAux is kept.
        /// </summary>
        private void SettingSaveAUXButton_Click(object sender, EventArgs e)
        {
            setting.GpibAddress_Aux = GpibAddressAUXTextBox.Text;
            setting.NplcIndex_Aux = NPLCSelectAUXComboBox.SelectedIndex;

            if (DeviceSelectAUXComboBox.SelectedItem != null)
                setting.DeviceAux = DeviceSelectAUXComboBox.SelectedItem.ToString();
        }

        // ---------- Resistance (Switch Test) ----------

        private async void ResistanceButton_Click(object sender, EventArgs e)
        {
            // No checked resistor gives index 0, meaning no resistor in the plan. A checked radio
            // whose text Main.ResistorIndexOfName maps to 0 is rejected as unknown. The radio Text
            // values are therefore the lookup keys.
            var pickedR = CheckedRadio(groupBox9);
            int resistorIndex = pickedR == null ? 0
                : Main.ResistorIndexOfName(pickedR.Text);

            if (pickedR != null && resistorIndex == 0)
            {
                MessageBox.Show("알 수 없는 저항: " + pickedR.Text, "Switch");
                return;
            }

            // All three groups must have a checked radio. They start with none checked, so the
            // user has to choose each once.
            if (CheckedRadio(groupBox10) == null
                || CheckedRadio(groupBox11) == null
                || CheckedRadio(groupBox12) == null)
            {
                MessageBox.Show("CC/CV · Probe · Device 를 모두 선택하세요.", "Switch");
                return;
            }

            bool isCc = radioButtonCC.Checked;
            bool fourProbe = radioButton4Probe.Checked;
            // A device choice other than 2450 or 6517 falls to 3458. The group check above
            // guarantees one of the three is checked.
            Main.ManualDmm dmm = radioButton2450.Checked ? Main.ManualDmm.D2450
                : radioButton6517.Checked ? Main.ManualDmm.D6517
                : Main.ManualDmm.D3458;

            // Checked after input validation, so selection errors are reported even with no switch
            // connected.
            if (_switch == null || !_switch.IsConnected)
            {
                MessageBox.Show("스위칭 장비가 연결되어 있지 않습니다.", "Switch");
                return;
            }

            var plan = Main.BuildManualSwitchPlan(isCc, fourProbe, dmm, resistorIndex);
            // The text is only used for the console log. For 2450 it leaves out CC/CV, probe and
            // resistor, as the message text states.
            string desc = dmm == Main.ManualDmm.D2450
                ? "2450 (Aux 경로 — CC/CV·Probe·저항 미사용)"
                : (isCc ? "CC" : "CV") + " / "
                  + (fourProbe ? "4Probe" : "2Probe") + " / "
                  + DmmName(dmm) + " / "
                  + (resistorIndex == 0 ? "저항 없음" : pickedR.Text);

            // The button is disabled during the await so repeated clicks cannot start overlapping
            // EnableAllAsync calls. The finally block re-enables it on both success and failure.
            ResistanceButton.Enabled = false;
            try
            {
                await _switch.EnableAllAsync(plan);
                Console.WriteLine($"[Switch] 수동 설정: {desc} -> {string.Join(", ", plan)}");
            }
            catch (Exception ex)
            {
                MessageBox.Show("스위치 설정 실패: " + ex.Message, "Switch");
            }
            finally
            {
                ResistanceButton.Enabled = true;
            }
        }

        /// <summary>
        /// Looks only at the direct child controls of the group box and returns the first checked
        /// radio, or null if none is checked.
        /// </summary>
        static RadioButton CheckedRadio(GroupBox box)
        {
            return box.Controls.OfType<RadioButton>().FirstOrDefault(r => r.Checked);
        }

        /// <summary>
        /// Short device label used only in the log text; anything other than 6517 or 2450 reads
        /// "3458".
        /// </summary>
        static string DmmName(Main.ManualDmm dmm)
        {
            switch (dmm)
            {
                case Main.ManualDmm.D6517: return "6517";
                case Main.ManualDmm.D2450: return "2450";
                default: return "3458";
            }
        }

        /// <summary>
        /// Disposes the designer container when one exists, then lets the base Form dispose the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the five tabs and wires most of the event handlers: the device and NPLC combo
        /// handlers, the voltage and current Save buttons, ResistanceButton, Load and FormClosing.
        /// Because the SelectedIndexChanged handlers are attached here, the constructor's later
        /// SelectedIndex assignments already run them.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.SwitchingPortTextBox = new System.Windows.Forms.TextBox();
            this.SwitchingIpTextBox = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.TcpNPLCCombox = new System.Windows.Forms.ComboBox();
            this.label21 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.TcpPortTextBox = new System.Windows.Forms.TextBox();
            this.TcpIpTextBox = new System.Windows.Forms.TextBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.DeviceSelectAUXComboBox = new System.Windows.Forms.ComboBox();
            this.label12 = new System.Windows.Forms.Label();
            this.SettingSaveAUXButton = new System.Windows.Forms.Button();
            this.NPLCSelectAUXComboBox = new System.Windows.Forms.ComboBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.GpibAddressAUXTextBox = new System.Windows.Forms.TextBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.DeviceSelectCurrentComboBox = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.SettingSaveCurrentButton = new System.Windows.Forms.Button();
            this.NPLCSelectCurrentComboBox = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.GpibAddressCurrentTextBox = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.DeviceSelectComboBox = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.NPLCSelectComboBox = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.GpibAddressTextBox = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.SettingSaveButton = new System.Windows.Forms.Button();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.BPSComboBox = new System.Windows.Forms.ComboBox();
            this.ComportComboBox = new System.Windows.Forms.ComboBox();
            this.label11 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.groupBox15 = new System.Windows.Forms.GroupBox();
            this.checkBoxSource200pA = new System.Windows.Forms.CheckBox();
            this.checkBoxSource2nA = new System.Windows.Forms.CheckBox();
            this.groupBox14 = new System.Windows.Forms.GroupBox();
            this.radioButton1A = new System.Windows.Forms.RadioButton();
            this.radioButton100nA = new System.Windows.Forms.RadioButton();
            this.radioButton100uA = new System.Windows.Forms.RadioButton();
            this.radioButton10uA = new System.Windows.Forms.RadioButton();
            this.radioButton1uA = new System.Windows.Forms.RadioButton();
            this.radioButton1mA = new System.Windows.Forms.RadioButton();
            this.radioButton10mA = new System.Windows.Forms.RadioButton();
            this.radioButton100mA = new System.Windows.Forms.RadioButton();
            this.radioButtonNone = new System.Windows.Forms.RadioButton();
            this.LimitTestCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.HighAccuracy100uCheckBox = new System.Windows.Forms.CheckBox();
            this.HighAccuracy10uCheckBox = new System.Windows.Forms.CheckBox();
            this.HighAccuracy1uCheckBox = new System.Windows.Forms.CheckBox();
            this.HighAccuracy100nCheckBox = new System.Windows.Forms.CheckBox();
            this.HighAccuracy20nCheckBox = new System.Windows.Forms.CheckBox();
            this.HighAccuracy2nCheckBox = new System.Windows.Forms.CheckBox();
            this.HighAccuracy200pCheckBox = new System.Windows.Forms.CheckBox();
            this.checkBox2 = new System.Windows.Forms.CheckBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.MEASCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox13 = new System.Windows.Forms.GroupBox();
            this.radioButton6517BAutoOFF = new System.Windows.Forms.RadioButton();
            this.radioButton6517BAutoON = new System.Windows.Forms.RadioButton();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.ResistanceButton = new System.Windows.Forms.Button();
            this.groupBox12 = new System.Windows.Forms.GroupBox();
            this.radioButton2450 = new System.Windows.Forms.RadioButton();
            this.radioButton6517 = new System.Windows.Forms.RadioButton();
            this.radioButton3458 = new System.Windows.Forms.RadioButton();
            this.groupBox11 = new System.Windows.Forms.GroupBox();
            this.radioButton4Probe = new System.Windows.Forms.RadioButton();
            this.radioButton2Probe = new System.Windows.Forms.RadioButton();
            this.groupBox10 = new System.Windows.Forms.GroupBox();
            this.radioButtonCC = new System.Windows.Forms.RadioButton();
            this.radioButtonCV = new System.Windows.Forms.RadioButton();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.radioButton20MΩ = new System.Windows.Forms.RadioButton();
            this.radioButton1TΩ = new System.Windows.Forms.RadioButton();
            this.radioButton100GΩ = new System.Windows.Forms.RadioButton();
            this.radioButton10GΩ = new System.Windows.Forms.RadioButton();
            this.radioButton2GΩ = new System.Windows.Forms.RadioButton();
            this.radioButton1GΩ = new System.Windows.Forms.RadioButton();
            this.radioButton200MΩ = new System.Windows.Forms.RadioButton();
            this.radioButton2MΩ = new System.Windows.Forms.RadioButton();
            this.radioButton200KΩ = new System.Windows.Forms.RadioButton();
            this.radioButton20KΩ = new System.Windows.Forms.RadioButton();
            this.radioButton2KΩ = new System.Windows.Forms.RadioButton();
            this.radioButton200Ω = new System.Windows.Forms.RadioButton();
            this.radioButton20Ω = new System.Windows.Forms.RadioButton();
            this.radioButton2Ω = new System.Windows.Forms.RadioButton();
            this.radioButton200minorΩ = new System.Windows.Forms.RadioButton();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.groupBox15.SuspendLayout();
            this.groupBox14.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.groupBox13.SuspendLayout();
            this.tabPage5.SuspendLayout();
            this.groupBox12.SuspendLayout();
            this.groupBox11.SuspendLayout();
            this.groupBox10.SuspendLayout();
            this.groupBox9.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Controls.Add(this.tabPage5);
            this.tabControl1.Location = new System.Drawing.Point(2, 3);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(559, 450);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.groupBox4);
            this.tabPage1.Controls.Add(this.groupBox1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(551, 424);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "SMU";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.label9);
            this.groupBox4.Controls.Add(this.label10);
            this.groupBox4.Controls.Add(this.SwitchingPortTextBox);
            this.groupBox4.Controls.Add(this.SwitchingIpTextBox);
            this.groupBox4.Location = new System.Drawing.Point(6, 177);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(424, 80);
            this.groupBox4.TabIndex = 4;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Switching";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(221, 37);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(27, 12);
            this.label9.TabIndex = 3;
            this.label9.Text = "Port";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(26, 37);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(16, 12);
            this.label10.TabIndex = 2;
            this.label10.Text = "IP";
            // 
            // SwitchingPortTextBox
            // 
            this.SwitchingPortTextBox.Location = new System.Drawing.Point(250, 32);
            this.SwitchingPortTextBox.Name = "SwitchingPortTextBox";
            this.SwitchingPortTextBox.Size = new System.Drawing.Size(133, 21);
            this.SwitchingPortTextBox.TabIndex = 1;
            // 
            // SwitchingIpTextBox
            // 
            this.SwitchingIpTextBox.Location = new System.Drawing.Point(44, 32);
            this.SwitchingIpTextBox.Name = "SwitchingIpTextBox";
            this.SwitchingIpTextBox.Size = new System.Drawing.Size(133, 21);
            this.SwitchingIpTextBox.TabIndex = 0;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.TcpNPLCCombox);
            this.groupBox1.Controls.Add(this.label21);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.TcpPortTextBox);
            this.groupBox1.Controls.Add(this.TcpIpTextBox);
            this.groupBox1.Location = new System.Drawing.Point(6, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(424, 122);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "MOTiV";
            // 
            // TcpNPLCCombox
            // 
            this.TcpNPLCCombox.FormattingEnabled = true;
            this.TcpNPLCCombox.Location = new System.Drawing.Point(250, 78);
            this.TcpNPLCCombox.Name = "TcpNPLCCombox";
            this.TcpNPLCCombox.Size = new System.Drawing.Size(133, 20);
            this.TcpNPLCCombox.TabIndex = 30;
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(211, 81);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(38, 12);
            this.label21.TabIndex = 28;
            this.label21.Text = "NPLC";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(221, 37);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(27, 12);
            this.label2.TabIndex = 3;
            this.label2.Text = "Port";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(26, 37);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(16, 12);
            this.label1.TabIndex = 2;
            this.label1.Text = "IP";
            // 
            // TcpPortTextBox
            // 
            this.TcpPortTextBox.Location = new System.Drawing.Point(250, 32);
            this.TcpPortTextBox.Name = "TcpPortTextBox";
            this.TcpPortTextBox.Size = new System.Drawing.Size(133, 21);
            this.TcpPortTextBox.TabIndex = 1;
            // 
            // TcpIpTextBox
            // 
            this.TcpIpTextBox.Location = new System.Drawing.Point(44, 32);
            this.TcpIpTextBox.Name = "TcpIpTextBox";
            this.TcpIpTextBox.Size = new System.Drawing.Size(133, 21);
            this.TcpIpTextBox.TabIndex = 0;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.groupBox6);
            this.tabPage2.Controls.Add(this.groupBox3);
            this.tabPage2.Controls.Add(this.groupBox2);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(551, 424);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "DMM";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.DeviceSelectAUXComboBox);
            this.groupBox6.Controls.Add(this.label12);
            this.groupBox6.Controls.Add(this.SettingSaveAUXButton);
            this.groupBox6.Controls.Add(this.NPLCSelectAUXComboBox);
            this.groupBox6.Controls.Add(this.label14);
            this.groupBox6.Controls.Add(this.label15);
            this.groupBox6.Controls.Add(this.GpibAddressAUXTextBox);
            this.groupBox6.Location = new System.Drawing.Point(6, 246);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(405, 108);
            this.groupBox6.TabIndex = 16;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "AUX";
            // 
            // DeviceSelectAUXComboBox
            // 
            this.DeviceSelectAUXComboBox.FormattingEnabled = true;
            this.DeviceSelectAUXComboBox.Location = new System.Drawing.Point(56, 20);
            this.DeviceSelectAUXComboBox.Name = "DeviceSelectAUXComboBox";
            this.DeviceSelectAUXComboBox.Size = new System.Drawing.Size(121, 20);
            this.DeviceSelectAUXComboBox.TabIndex = 7;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(10, 24);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(43, 12);
            this.label12.TabIndex = 8;
            this.label12.Text = "Device";
            // 
            // SettingSaveAUXButton
            // 
            this.SettingSaveAUXButton.Location = new System.Drawing.Point(272, 62);
            this.SettingSaveAUXButton.Name = "SettingSaveAUXButton";
            this.SettingSaveAUXButton.Size = new System.Drawing.Size(100, 28);
            this.SettingSaveAUXButton.TabIndex = 13;
            this.SettingSaveAUXButton.Text = "Save";
            this.SettingSaveAUXButton.UseVisualStyleBackColor = true;
            // 
            // NPLCSelectAUXComboBox
            // 
            this.NPLCSelectAUXComboBox.FormattingEnabled = true;
            this.NPLCSelectAUXComboBox.Location = new System.Drawing.Point(56, 62);
            this.NPLCSelectAUXComboBox.Name = "NPLCSelectAUXComboBox";
            this.NPLCSelectAUXComboBox.Size = new System.Drawing.Size(121, 20);
            this.NPLCSelectAUXComboBox.TabIndex = 9;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(215, 25);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(52, 12);
            this.label14.TabIndex = 12;
            this.label14.Text = "Address";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(11, 66);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(38, 12);
            this.label15.TabIndex = 10;
            this.label15.Text = "NPLC";
            // 
            // GpibAddressAUXTextBox
            // 
            this.GpibAddressAUXTextBox.Location = new System.Drawing.Point(272, 19);
            this.GpibAddressAUXTextBox.Name = "GpibAddressAUXTextBox";
            this.GpibAddressAUXTextBox.Size = new System.Drawing.Size(100, 21);
            this.GpibAddressAUXTextBox.TabIndex = 11;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.DeviceSelectCurrentComboBox);
            this.groupBox3.Controls.Add(this.label8);
            this.groupBox3.Controls.Add(this.SettingSaveCurrentButton);
            this.groupBox3.Controls.Add(this.NPLCSelectCurrentComboBox);
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.GpibAddressCurrentTextBox);
            this.groupBox3.Location = new System.Drawing.Point(6, 122);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(405, 108);
            this.groupBox3.TabIndex = 15;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Low Current";
            // 
            // DeviceSelectCurrentComboBox
            // 
            this.DeviceSelectCurrentComboBox.FormattingEnabled = true;
            this.DeviceSelectCurrentComboBox.Location = new System.Drawing.Point(56, 20);
            this.DeviceSelectCurrentComboBox.Name = "DeviceSelectCurrentComboBox";
            this.DeviceSelectCurrentComboBox.Size = new System.Drawing.Size(121, 20);
            this.DeviceSelectCurrentComboBox.TabIndex = 7;
            this.DeviceSelectCurrentComboBox.SelectedIndexChanged += new System.EventHandler(this.DeviceSelectCurrentComboBox_SelectedIndexChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(10, 24);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(43, 12);
            this.label8.TabIndex = 8;
            this.label8.Text = "Device";
            // 
            // SettingSaveCurrentButton
            // 
            this.SettingSaveCurrentButton.Location = new System.Drawing.Point(272, 62);
            this.SettingSaveCurrentButton.Name = "SettingSaveCurrentButton";
            this.SettingSaveCurrentButton.Size = new System.Drawing.Size(100, 28);
            this.SettingSaveCurrentButton.TabIndex = 13;
            this.SettingSaveCurrentButton.Text = "Save";
            this.SettingSaveCurrentButton.UseVisualStyleBackColor = true;
            this.SettingSaveCurrentButton.Click += new System.EventHandler(this.SettingSaveCurrentButton_Click);
            // 
            // NPLCSelectCurrentComboBox
            // 
            this.NPLCSelectCurrentComboBox.FormattingEnabled = true;
            this.NPLCSelectCurrentComboBox.Location = new System.Drawing.Point(56, 62);
            this.NPLCSelectCurrentComboBox.Name = "NPLCSelectCurrentComboBox";
            this.NPLCSelectCurrentComboBox.Size = new System.Drawing.Size(121, 20);
            this.NPLCSelectCurrentComboBox.TabIndex = 9;
            this.NPLCSelectCurrentComboBox.SelectedIndexChanged += new System.EventHandler(this.NPLCSelectCurrentComboBox_SelectedIndexChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(215, 25);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(52, 12);
            this.label6.TabIndex = 12;
            this.label6.Text = "Address";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(11, 66);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(38, 12);
            this.label7.TabIndex = 10;
            this.label7.Text = "NPLC";
            // 
            // GpibAddressCurrentTextBox
            // 
            this.GpibAddressCurrentTextBox.Location = new System.Drawing.Point(272, 19);
            this.GpibAddressCurrentTextBox.Name = "GpibAddressCurrentTextBox";
            this.GpibAddressCurrentTextBox.Size = new System.Drawing.Size(100, 21);
            this.GpibAddressCurrentTextBox.TabIndex = 11;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.DeviceSelectComboBox);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.NPLCSelectComboBox);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.GpibAddressTextBox);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.SettingSaveButton);
            this.groupBox2.Location = new System.Drawing.Point(6, 6);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(405, 110);
            this.groupBox2.TabIndex = 14;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Voltage and High Current";
            // 
            // DeviceSelectComboBox
            // 
            this.DeviceSelectComboBox.FormattingEnabled = true;
            this.DeviceSelectComboBox.Location = new System.Drawing.Point(56, 20);
            this.DeviceSelectComboBox.Name = "DeviceSelectComboBox";
            this.DeviceSelectComboBox.Size = new System.Drawing.Size(121, 20);
            this.DeviceSelectComboBox.TabIndex = 0;
            this.DeviceSelectComboBox.SelectedIndexChanged += new System.EventHandler(this.DeviceSelectComboBox_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(10, 24);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(43, 12);
            this.label3.TabIndex = 1;
            this.label3.Text = "Device";
            // 
            // NPLCSelectComboBox
            // 
            this.NPLCSelectComboBox.FormattingEnabled = true;
            this.NPLCSelectComboBox.Location = new System.Drawing.Point(56, 62);
            this.NPLCSelectComboBox.Name = "NPLCSelectComboBox";
            this.NPLCSelectComboBox.Size = new System.Drawing.Size(121, 20);
            this.NPLCSelectComboBox.TabIndex = 2;
            this.NPLCSelectComboBox.SelectedIndexChanged += new System.EventHandler(this.NPLCSelectComboBox_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(11, 66);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(38, 12);
            this.label4.TabIndex = 3;
            this.label4.Text = "NPLC";
            // 
            // GpibAddressTextBox
            // 
            this.GpibAddressTextBox.Location = new System.Drawing.Point(272, 19);
            this.GpibAddressTextBox.Name = "GpibAddressTextBox";
            this.GpibAddressTextBox.Size = new System.Drawing.Size(100, 21);
            this.GpibAddressTextBox.TabIndex = 4;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(215, 25);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(52, 12);
            this.label5.TabIndex = 5;
            this.label5.Text = "Address";
            // 
            // SettingSaveButton
            // 
            this.SettingSaveButton.Location = new System.Drawing.Point(272, 62);
            this.SettingSaveButton.Name = "SettingSaveButton";
            this.SettingSaveButton.Size = new System.Drawing.Size(100, 28);
            this.SettingSaveButton.TabIndex = 6;
            this.SettingSaveButton.Text = "Save";
            this.SettingSaveButton.UseVisualStyleBackColor = true;
            this.SettingSaveButton.Click += new System.EventHandler(this.SettingSaveButton_Click);
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.groupBox5);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(551, 424);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Serial";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.BPSComboBox);
            this.groupBox5.Controls.Add(this.ComportComboBox);
            this.groupBox5.Controls.Add(this.label11);
            this.groupBox5.Controls.Add(this.label13);
            this.groupBox5.Location = new System.Drawing.Point(20, 23);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(405, 72);
            this.groupBox5.TabIndex = 15;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Temperature";
            // 
            // BPSComboBox
            // 
            this.BPSComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.BPSComboBox.FormattingEnabled = true;
            this.BPSComboBox.Location = new System.Drawing.Point(249, 25);
            this.BPSComboBox.Name = "BPSComboBox";
            this.BPSComboBox.Size = new System.Drawing.Size(100, 20);
            this.BPSComboBox.TabIndex = 8;
            // 
            // ComportComboBox
            // 
            this.ComportComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComportComboBox.FormattingEnabled = true;
            this.ComportComboBox.Location = new System.Drawing.Point(69, 25);
            this.ComportComboBox.Name = "ComportComboBox";
            this.ComportComboBox.Size = new System.Drawing.Size(100, 20);
            this.ComportComboBox.TabIndex = 7;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(10, 29);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(53, 12);
            this.label11.TabIndex = 1;
            this.label11.Text = "Comport";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(214, 30);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(29, 12);
            this.label13.TabIndex = 5;
            this.label13.Text = "BPS";
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.groupBox7);
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage4.Size = new System.Drawing.Size(551, 424);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "Setting";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.groupBox15);
            this.groupBox7.Controls.Add(this.groupBox14);
            this.groupBox7.Controls.Add(this.LimitTestCheckBox);
            this.groupBox7.Controls.Add(this.groupBox8);
            this.groupBox7.Controls.Add(this.checkBox2);
            this.groupBox7.Controls.Add(this.checkBox1);
            this.groupBox7.Controls.Add(this.MEASCheckBox);
            this.groupBox7.Controls.Add(this.groupBox13);
            this.groupBox7.Location = new System.Drawing.Point(19, 29);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(510, 368);
            this.groupBox7.TabIndex = 16;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "Setting";
            // 
            // groupBox15
            // 
            this.groupBox15.Controls.Add(this.checkBoxSource200pA);
            this.groupBox15.Controls.Add(this.checkBoxSource2nA);
            this.groupBox15.Location = new System.Drawing.Point(209, 30);
            this.groupBox15.Name = "groupBox15";
            this.groupBox15.Size = new System.Drawing.Size(285, 46);
            this.groupBox15.TabIndex = 35;
            this.groupBox15.TabStop = false;
            this.groupBox15.Text = "Minus Plus 뒤집기 (선택하면 뒤집어짐)";
            // 
            // checkBoxSource200pA
            // 
            this.checkBoxSource200pA.AutoSize = true;
            this.checkBoxSource200pA.Location = new System.Drawing.Point(148, 19);
            this.checkBoxSource200pA.Name = "checkBoxSource200pA";
            this.checkBoxSource200pA.Size = new System.Drawing.Size(101, 16);
            this.checkBoxSource200pA.TabIndex = 6;
            this.checkBoxSource200pA.Text = "Source 200pA";
            this.checkBoxSource200pA.UseVisualStyleBackColor = true;
            // 
            // checkBoxSource2nA
            // 
            this.checkBoxSource2nA.AutoSize = true;
            this.checkBoxSource2nA.Location = new System.Drawing.Point(31, 20);
            this.checkBoxSource2nA.Name = "checkBoxSource2nA";
            this.checkBoxSource2nA.Size = new System.Drawing.Size(89, 16);
            this.checkBoxSource2nA.TabIndex = 5;
            this.checkBoxSource2nA.Text = "Source 2nA";
            this.checkBoxSource2nA.UseVisualStyleBackColor = true;
            // 
            // groupBox14
            // 
            this.groupBox14.Controls.Add(this.radioButton1A);
            this.groupBox14.Controls.Add(this.radioButton100nA);
            this.groupBox14.Controls.Add(this.radioButton100uA);
            this.groupBox14.Controls.Add(this.radioButton10uA);
            this.groupBox14.Controls.Add(this.radioButton1uA);
            this.groupBox14.Controls.Add(this.radioButton1mA);
            this.groupBox14.Controls.Add(this.radioButton10mA);
            this.groupBox14.Controls.Add(this.radioButton100mA);
            this.groupBox14.Controls.Add(this.radioButtonNone);
            this.groupBox14.Location = new System.Drawing.Point(17, 82);
            this.groupBox14.Name = "groupBox14";
            this.groupBox14.Size = new System.Drawing.Size(477, 54);
            this.groupBox14.TabIndex = 34;
            this.groupBox14.TabStop = false;
            this.groupBox14.Text = "Current 3458 범위";
            // 
            // radioButton1A
            // 
            this.radioButton1A.AutoSize = true;
            this.radioButton1A.Location = new System.Drawing.Point(64, 20);
            this.radioButton1A.Name = "radioButton1A";
            this.radioButton1A.Size = new System.Drawing.Size(37, 16);
            this.radioButton1A.TabIndex = 11;
            this.radioButton1A.TabStop = true;
            this.radioButton1A.Text = "1A";
            this.radioButton1A.UseVisualStyleBackColor = true;
            // 
            // radioButton100nA
            // 
            this.radioButton100nA.AutoSize = true;
            this.radioButton100nA.Location = new System.Drawing.Point(419, 20);
            this.radioButton100nA.Name = "radioButton100nA";
            this.radioButton100nA.Size = new System.Drawing.Size(56, 16);
            this.radioButton100nA.TabIndex = 10;
            this.radioButton100nA.TabStop = true;
            this.radioButton100nA.Text = "100nA";
            this.radioButton100nA.UseVisualStyleBackColor = true;
            // 
            // radioButton100uA
            // 
            this.radioButton100uA.AutoSize = true;
            this.radioButton100uA.Location = new System.Drawing.Point(265, 20);
            this.radioButton100uA.Name = "radioButton100uA";
            this.radioButton100uA.Size = new System.Drawing.Size(56, 16);
            this.radioButton100uA.TabIndex = 9;
            this.radioButton100uA.TabStop = true;
            this.radioButton100uA.Text = "100uA";
            this.radioButton100uA.UseVisualStyleBackColor = true;
            // 
            // radioButton10uA
            // 
            this.radioButton10uA.AutoSize = true;
            this.radioButton10uA.Location = new System.Drawing.Point(322, 20);
            this.radioButton10uA.Name = "radioButton10uA";
            this.radioButton10uA.Size = new System.Drawing.Size(50, 16);
            this.radioButton10uA.TabIndex = 8;
            this.radioButton10uA.TabStop = true;
            this.radioButton10uA.Text = "10uA";
            this.radioButton10uA.UseVisualStyleBackColor = true;
            // 
            // radioButton1uA
            // 
            this.radioButton1uA.AutoSize = true;
            this.radioButton1uA.Location = new System.Drawing.Point(375, 20);
            this.radioButton1uA.Name = "radioButton1uA";
            this.radioButton1uA.Size = new System.Drawing.Size(44, 16);
            this.radioButton1uA.TabIndex = 7;
            this.radioButton1uA.TabStop = true;
            this.radioButton1uA.Text = "1uA";
            this.radioButton1uA.UseVisualStyleBackColor = true;
            // 
            // radioButton1mA
            // 
            this.radioButton1mA.AutoSize = true;
            this.radioButton1mA.Location = new System.Drawing.Point(214, 20);
            this.radioButton1mA.Name = "radioButton1mA";
            this.radioButton1mA.Size = new System.Drawing.Size(48, 16);
            this.radioButton1mA.TabIndex = 6;
            this.radioButton1mA.TabStop = true;
            this.radioButton1mA.Text = "1mA";
            this.radioButton1mA.UseVisualStyleBackColor = true;
            // 
            // radioButton10mA
            // 
            this.radioButton10mA.AutoSize = true;
            this.radioButton10mA.Location = new System.Drawing.Point(161, 20);
            this.radioButton10mA.Name = "radioButton10mA";
            this.radioButton10mA.Size = new System.Drawing.Size(54, 16);
            this.radioButton10mA.TabIndex = 5;
            this.radioButton10mA.TabStop = true;
            this.radioButton10mA.Text = "10mA";
            this.radioButton10mA.UseVisualStyleBackColor = true;
            // 
            // radioButton100mA
            // 
            this.radioButton100mA.AutoSize = true;
            this.radioButton100mA.Location = new System.Drawing.Point(103, 20);
            this.radioButton100mA.Name = "radioButton100mA";
            this.radioButton100mA.Size = new System.Drawing.Size(60, 16);
            this.radioButton100mA.TabIndex = 4;
            this.radioButton100mA.TabStop = true;
            this.radioButton100mA.Text = "100mA";
            this.radioButton100mA.UseVisualStyleBackColor = true;
            // 
            // radioButtonNone
            // 
            this.radioButtonNone.AutoSize = true;
            this.radioButtonNone.Location = new System.Drawing.Point(11, 20);
            this.radioButtonNone.Name = "radioButtonNone";
            this.radioButtonNone.Size = new System.Drawing.Size(53, 16);
            this.radioButtonNone.TabIndex = 3;
            this.radioButtonNone.TabStop = true;
            this.radioButtonNone.Text = "None";
            this.radioButtonNone.UseVisualStyleBackColor = true;
            // 
            // LimitTestCheckBox
            // 
            this.LimitTestCheckBox.AutoSize = true;
            this.LimitTestCheckBox.Location = new System.Drawing.Point(422, 328);
            this.LimitTestCheckBox.Name = "LimitTestCheckBox";
            this.LimitTestCheckBox.Size = new System.Drawing.Size(80, 16);
            this.LimitTestCheckBox.TabIndex = 28;
            this.LimitTestCheckBox.Text = "Limit Test";
            this.LimitTestCheckBox.UseVisualStyleBackColor = true;
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.HighAccuracy100uCheckBox);
            this.groupBox8.Controls.Add(this.HighAccuracy10uCheckBox);
            this.groupBox8.Controls.Add(this.HighAccuracy1uCheckBox);
            this.groupBox8.Controls.Add(this.HighAccuracy100nCheckBox);
            this.groupBox8.Controls.Add(this.HighAccuracy20nCheckBox);
            this.groupBox8.Controls.Add(this.HighAccuracy2nCheckBox);
            this.groupBox8.Controls.Add(this.HighAccuracy200pCheckBox);
            this.groupBox8.Location = new System.Drawing.Point(153, 299);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(50, 58);
            this.groupBox8.TabIndex = 27;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "6517B High Accuracy (NPLC 10)";
            this.groupBox8.Visible = false;
            // 
            // HighAccuracy100uCheckBox
            // 
            this.HighAccuracy100uCheckBox.AutoSize = true;
            this.HighAccuracy100uCheckBox.Location = new System.Drawing.Point(343, 29);
            this.HighAccuracy100uCheckBox.Name = "HighAccuracy100uCheckBox";
            this.HighAccuracy100uCheckBox.Size = new System.Drawing.Size(57, 16);
            this.HighAccuracy100uCheckBox.TabIndex = 6;
            this.HighAccuracy100uCheckBox.Text = "100uA";
            this.HighAccuracy100uCheckBox.UseVisualStyleBackColor = true;
            // 
            // HighAccuracy10uCheckBox
            // 
            this.HighAccuracy10uCheckBox.AutoSize = true;
            this.HighAccuracy10uCheckBox.Location = new System.Drawing.Point(290, 29);
            this.HighAccuracy10uCheckBox.Name = "HighAccuracy10uCheckBox";
            this.HighAccuracy10uCheckBox.Size = new System.Drawing.Size(51, 16);
            this.HighAccuracy10uCheckBox.TabIndex = 5;
            this.HighAccuracy10uCheckBox.Text = "10uA";
            this.HighAccuracy10uCheckBox.UseVisualStyleBackColor = true;
            // 
            // HighAccuracy1uCheckBox
            // 
            this.HighAccuracy1uCheckBox.AutoSize = true;
            this.HighAccuracy1uCheckBox.Location = new System.Drawing.Point(237, 29);
            this.HighAccuracy1uCheckBox.Name = "HighAccuracy1uCheckBox";
            this.HighAccuracy1uCheckBox.Size = new System.Drawing.Size(45, 16);
            this.HighAccuracy1uCheckBox.TabIndex = 4;
            this.HighAccuracy1uCheckBox.Text = "1uA";
            this.HighAccuracy1uCheckBox.UseVisualStyleBackColor = true;
            // 
            // HighAccuracy100nCheckBox
            // 
            this.HighAccuracy100nCheckBox.AutoSize = true;
            this.HighAccuracy100nCheckBox.Location = new System.Drawing.Point(180, 29);
            this.HighAccuracy100nCheckBox.Name = "HighAccuracy100nCheckBox";
            this.HighAccuracy100nCheckBox.Size = new System.Drawing.Size(57, 16);
            this.HighAccuracy100nCheckBox.TabIndex = 3;
            this.HighAccuracy100nCheckBox.Text = "100nA";
            this.HighAccuracy100nCheckBox.UseVisualStyleBackColor = true;
            // 
            // HighAccuracy20nCheckBox
            // 
            this.HighAccuracy20nCheckBox.AutoSize = true;
            this.HighAccuracy20nCheckBox.Location = new System.Drawing.Point(125, 29);
            this.HighAccuracy20nCheckBox.Name = "HighAccuracy20nCheckBox";
            this.HighAccuracy20nCheckBox.Size = new System.Drawing.Size(51, 16);
            this.HighAccuracy20nCheckBox.TabIndex = 2;
            this.HighAccuracy20nCheckBox.Text = "20nA";
            this.HighAccuracy20nCheckBox.UseVisualStyleBackColor = true;
            // 
            // HighAccuracy2nCheckBox
            // 
            this.HighAccuracy2nCheckBox.AutoSize = true;
            this.HighAccuracy2nCheckBox.Location = new System.Drawing.Point(72, 29);
            this.HighAccuracy2nCheckBox.Name = "HighAccuracy2nCheckBox";
            this.HighAccuracy2nCheckBox.Size = new System.Drawing.Size(45, 16);
            this.HighAccuracy2nCheckBox.TabIndex = 1;
            this.HighAccuracy2nCheckBox.Text = "2nA";
            this.HighAccuracy2nCheckBox.UseVisualStyleBackColor = true;
            // 
            // HighAccuracy200pCheckBox
            // 
            this.HighAccuracy200pCheckBox.AutoSize = true;
            this.HighAccuracy200pCheckBox.Location = new System.Drawing.Point(15, 29);
            this.HighAccuracy200pCheckBox.Name = "HighAccuracy200pCheckBox";
            this.HighAccuracy200pCheckBox.Size = new System.Drawing.Size(57, 16);
            this.HighAccuracy200pCheckBox.TabIndex = 0;
            this.HighAccuracy200pCheckBox.Text = "200pA";
            this.HighAccuracy200pCheckBox.UseVisualStyleBackColor = true;
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.Location = new System.Drawing.Point(84, 341);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new System.Drawing.Size(51, 16);
            this.checkBox2.TabIndex = 26;
            this.checkBox2.Text = "Limit";
            this.checkBox2.UseVisualStyleBackColor = true;
            this.checkBox2.Visible = false;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(27, 341);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(51, 16);
            this.checkBox1.TabIndex = 25;
            this.checkBox1.Text = "Limit";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.Visible = false;
            // 
            // MEASCheckBox
            // 
            this.MEASCheckBox.AutoSize = true;
            this.MEASCheckBox.Location = new System.Drawing.Point(27, 309);
            this.MEASCheckBox.Name = "MEASCheckBox";
            this.MEASCheckBox.Size = new System.Drawing.Size(89, 16);
            this.MEASCheckBox.TabIndex = 24;
            this.MEASCheckBox.Text = "Use MEAS:";
            this.MEASCheckBox.UseVisualStyleBackColor = true;
            this.MEASCheckBox.Visible = false;
            // 
            // groupBox13
            // 
            this.groupBox13.Controls.Add(this.radioButton6517BAutoOFF);
            this.groupBox13.Controls.Add(this.radioButton6517BAutoON);
            this.groupBox13.Location = new System.Drawing.Point(17, 30);
            this.groupBox13.Name = "groupBox13";
            this.groupBox13.Size = new System.Drawing.Size(176, 46);
            this.groupBox13.TabIndex = 33;
            this.groupBox13.TabStop = false;
            this.groupBox13.Text = "6517B Range";
            // 
            // radioButton6517BAutoOFF
            // 
            this.radioButton6517BAutoOFF.AutoSize = true;
            this.radioButton6517BAutoOFF.Location = new System.Drawing.Point(88, 20);
            this.radioButton6517BAutoOFF.Name = "radioButton6517BAutoOFF";
            this.radioButton6517BAutoOFF.Size = new System.Drawing.Size(65, 16);
            this.radioButton6517BAutoOFF.TabIndex = 4;
            this.radioButton6517BAutoOFF.TabStop = true;
            this.radioButton6517BAutoOFF.Text = "Manual";
            this.radioButton6517BAutoOFF.UseVisualStyleBackColor = true;
            // 
            // radioButton6517BAutoON
            // 
            this.radioButton6517BAutoON.AutoSize = true;
            this.radioButton6517BAutoON.Location = new System.Drawing.Point(11, 20);
            this.radioButton6517BAutoON.Name = "radioButton6517BAutoON";
            this.radioButton6517BAutoON.Size = new System.Drawing.Size(48, 16);
            this.radioButton6517BAutoON.TabIndex = 3;
            this.radioButton6517BAutoON.TabStop = true;
            this.radioButton6517BAutoON.Text = "Auto";
            this.radioButton6517BAutoON.UseVisualStyleBackColor = true;
            // 
            // tabPage5
            // 
            this.tabPage5.Controls.Add(this.ResistanceButton);
            this.tabPage5.Controls.Add(this.groupBox12);
            this.tabPage5.Controls.Add(this.groupBox11);
            this.tabPage5.Controls.Add(this.groupBox10);
            this.tabPage5.Controls.Add(this.groupBox9);
            this.tabPage5.Location = new System.Drawing.Point(4, 22);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage5.Size = new System.Drawing.Size(551, 424);
            this.tabPage5.TabIndex = 4;
            this.tabPage5.Text = "Switch Test";
            this.tabPage5.UseVisualStyleBackColor = true;
            // 
            // ResistanceButton
            // 
            this.ResistanceButton.Location = new System.Drawing.Point(442, 165);
            this.ResistanceButton.Name = "ResistanceButton";
            this.ResistanceButton.Size = new System.Drawing.Size(59, 35);
            this.ResistanceButton.TabIndex = 17;
            this.ResistanceButton.Text = "Set";
            this.ResistanceButton.UseVisualStyleBackColor = true;
            this.ResistanceButton.Click += new System.EventHandler(this.ResistanceButton_Click);
            // 
            // groupBox12
            // 
            this.groupBox12.Controls.Add(this.radioButton2450);
            this.groupBox12.Controls.Add(this.radioButton6517);
            this.groupBox12.Controls.Add(this.radioButton3458);
            this.groupBox12.Location = new System.Drawing.Point(322, 113);
            this.groupBox12.Name = "groupBox12";
            this.groupBox12.Size = new System.Drawing.Size(179, 46);
            this.groupBox12.TabIndex = 32;
            this.groupBox12.TabStop = false;
            this.groupBox12.Text = "Device";
            // 
            // radioButton2450
            // 
            this.radioButton2450.AutoSize = true;
            this.radioButton2450.Location = new System.Drawing.Point(124, 20);
            this.radioButton2450.Name = "radioButton2450";
            this.radioButton2450.Size = new System.Drawing.Size(47, 16);
            this.radioButton2450.TabIndex = 5;
            this.radioButton2450.TabStop = true;
            this.radioButton2450.Text = "2450";
            this.radioButton2450.UseVisualStyleBackColor = true;
            // 
            // radioButton6517
            // 
            this.radioButton6517.AutoSize = true;
            this.radioButton6517.Location = new System.Drawing.Point(68, 20);
            this.radioButton6517.Name = "radioButton6517";
            this.radioButton6517.Size = new System.Drawing.Size(47, 16);
            this.radioButton6517.TabIndex = 4;
            this.radioButton6517.TabStop = true;
            this.radioButton6517.Text = "6517";
            this.radioButton6517.UseVisualStyleBackColor = true;
            // 
            // radioButton3458
            // 
            this.radioButton3458.AutoSize = true;
            this.radioButton3458.Location = new System.Drawing.Point(11, 20);
            this.radioButton3458.Name = "radioButton3458";
            this.radioButton3458.Size = new System.Drawing.Size(47, 16);
            this.radioButton3458.TabIndex = 3;
            this.radioButton3458.TabStop = true;
            this.radioButton3458.Text = "3458";
            this.radioButton3458.UseVisualStyleBackColor = true;
            // 
            // groupBox11
            // 
            this.groupBox11.Controls.Add(this.radioButton4Probe);
            this.groupBox11.Controls.Add(this.radioButton2Probe);
            this.groupBox11.Location = new System.Drawing.Point(25, 113);
            this.groupBox11.Name = "groupBox11";
            this.groupBox11.Size = new System.Drawing.Size(152, 46);
            this.groupBox11.TabIndex = 31;
            this.groupBox11.TabStop = false;
            this.groupBox11.Text = "Probe";
            // 
            // radioButton4Probe
            // 
            this.radioButton4Probe.AutoSize = true;
            this.radioButton4Probe.Location = new System.Drawing.Point(78, 20);
            this.radioButton4Probe.Name = "radioButton4Probe";
            this.radioButton4Probe.Size = new System.Drawing.Size(68, 16);
            this.radioButton4Probe.TabIndex = 4;
            this.radioButton4Probe.TabStop = true;
            this.radioButton4Probe.Text = "4-Probe";
            this.radioButton4Probe.UseVisualStyleBackColor = true;
            // 
            // radioButton2Probe
            // 
            this.radioButton2Probe.AutoSize = true;
            this.radioButton2Probe.Location = new System.Drawing.Point(11, 20);
            this.radioButton2Probe.Name = "radioButton2Probe";
            this.radioButton2Probe.Size = new System.Drawing.Size(68, 16);
            this.radioButton2Probe.TabIndex = 3;
            this.radioButton2Probe.TabStop = true;
            this.radioButton2Probe.Text = "2-Probe";
            this.radioButton2Probe.UseVisualStyleBackColor = true;
            // 
            // groupBox10
            // 
            this.groupBox10.Controls.Add(this.radioButtonCC);
            this.groupBox10.Controls.Add(this.radioButtonCV);
            this.groupBox10.Location = new System.Drawing.Point(183, 113);
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.Size = new System.Drawing.Size(133, 46);
            this.groupBox10.TabIndex = 30;
            this.groupBox10.TabStop = false;
            this.groupBox10.Text = "CC/ CV";
            // 
            // radioButtonCC
            // 
            this.radioButtonCC.AutoSize = true;
            this.radioButtonCC.Location = new System.Drawing.Point(78, 20);
            this.radioButtonCC.Name = "radioButtonCC";
            this.radioButtonCC.Size = new System.Drawing.Size(41, 16);
            this.radioButtonCC.TabIndex = 4;
            this.radioButtonCC.TabStop = true;
            this.radioButtonCC.Text = "CC";
            this.radioButtonCC.UseVisualStyleBackColor = true;
            // 
            // radioButtonCV
            // 
            this.radioButtonCV.AutoSize = true;
            this.radioButtonCV.Location = new System.Drawing.Point(11, 20);
            this.radioButtonCV.Name = "radioButtonCV";
            this.radioButtonCV.Size = new System.Drawing.Size(40, 16);
            this.radioButtonCV.TabIndex = 3;
            this.radioButtonCV.TabStop = true;
            this.radioButtonCV.Text = "CV";
            this.radioButtonCV.UseVisualStyleBackColor = true;
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.radioButton20MΩ);
            this.groupBox9.Controls.Add(this.radioButton1TΩ);
            this.groupBox9.Controls.Add(this.radioButton100GΩ);
            this.groupBox9.Controls.Add(this.radioButton10GΩ);
            this.groupBox9.Controls.Add(this.radioButton2GΩ);
            this.groupBox9.Controls.Add(this.radioButton1GΩ);
            this.groupBox9.Controls.Add(this.radioButton200MΩ);
            this.groupBox9.Controls.Add(this.radioButton2MΩ);
            this.groupBox9.Controls.Add(this.radioButton200KΩ);
            this.groupBox9.Controls.Add(this.radioButton20KΩ);
            this.groupBox9.Controls.Add(this.radioButton2KΩ);
            this.groupBox9.Controls.Add(this.radioButton200Ω);
            this.groupBox9.Controls.Add(this.radioButton20Ω);
            this.groupBox9.Controls.Add(this.radioButton2Ω);
            this.groupBox9.Controls.Add(this.radioButton200minorΩ);
            this.groupBox9.Location = new System.Drawing.Point(25, 23);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Size = new System.Drawing.Size(476, 84);
            this.groupBox9.TabIndex = 29;
            this.groupBox9.TabStop = false;
            this.groupBox9.Text = "Resistance";
            // 
            // radioButton20MΩ
            // 
            this.radioButton20MΩ.AutoSize = true;
            this.radioButton20MΩ.Location = new System.Drawing.Point(8, 51);
            this.radioButton20MΩ.Name = "radioButton20MΩ";
            this.radioButton20MΩ.Size = new System.Drawing.Size(55, 16);
            this.radioButton20MΩ.TabIndex = 16;
            this.radioButton20MΩ.TabStop = true;
            this.radioButton20MΩ.Text = "20MΩ";
            this.radioButton20MΩ.UseVisualStyleBackColor = true;
            // 
            // radioButton1TΩ
            // 
            this.radioButton1TΩ.AutoSize = true;
            this.radioButton1TΩ.Location = new System.Drawing.Point(368, 54);
            this.radioButton1TΩ.Name = "radioButton1TΩ";
            this.radioButton1TΩ.Size = new System.Drawing.Size(46, 16);
            this.radioButton1TΩ.TabIndex = 15;
            this.radioButton1TΩ.TabStop = true;
            this.radioButton1TΩ.Text = "1TΩ";
            this.radioButton1TΩ.UseVisualStyleBackColor = true;
            // 
            // radioButton100GΩ
            // 
            this.radioButton100GΩ.AutoSize = true;
            this.radioButton100GΩ.Location = new System.Drawing.Point(303, 54);
            this.radioButton100GΩ.Name = "radioButton100GΩ";
            this.radioButton100GΩ.Size = new System.Drawing.Size(59, 16);
            this.radioButton100GΩ.TabIndex = 14;
            this.radioButton100GΩ.TabStop = true;
            this.radioButton100GΩ.Text = "100GΩ";
            this.radioButton100GΩ.UseVisualStyleBackColor = true;
            // 
            // radioButton10GΩ
            // 
            this.radioButton10GΩ.AutoSize = true;
            this.radioButton10GΩ.Location = new System.Drawing.Point(245, 54);
            this.radioButton10GΩ.Name = "radioButton10GΩ";
            this.radioButton10GΩ.Size = new System.Drawing.Size(53, 16);
            this.radioButton10GΩ.TabIndex = 13;
            this.radioButton10GΩ.TabStop = true;
            this.radioButton10GΩ.Text = "10GΩ";
            this.radioButton10GΩ.UseVisualStyleBackColor = true;
            // 
            // radioButton2GΩ
            // 
            this.radioButton2GΩ.AutoSize = true;
            this.radioButton2GΩ.Location = new System.Drawing.Point(192, 54);
            this.radioButton2GΩ.Name = "radioButton2GΩ";
            this.radioButton2GΩ.Size = new System.Drawing.Size(47, 16);
            this.radioButton2GΩ.TabIndex = 12;
            this.radioButton2GΩ.TabStop = true;
            this.radioButton2GΩ.Text = "2GΩ";
            this.radioButton2GΩ.UseVisualStyleBackColor = true;
            // 
            // radioButton1GΩ
            // 
            this.radioButton1GΩ.AutoSize = true;
            this.radioButton1GΩ.Location = new System.Drawing.Point(139, 53);
            this.radioButton1GΩ.Name = "radioButton1GΩ";
            this.radioButton1GΩ.Size = new System.Drawing.Size(47, 16);
            this.radioButton1GΩ.TabIndex = 11;
            this.radioButton1GΩ.TabStop = true;
            this.radioButton1GΩ.Text = "1GΩ";
            this.radioButton1GΩ.UseVisualStyleBackColor = true;
            // 
            // radioButton200MΩ
            // 
            this.radioButton200MΩ.AutoSize = true;
            this.radioButton200MΩ.Location = new System.Drawing.Point(72, 53);
            this.radioButton200MΩ.Name = "radioButton200MΩ";
            this.radioButton200MΩ.Size = new System.Drawing.Size(61, 16);
            this.radioButton200MΩ.TabIndex = 10;
            this.radioButton200MΩ.TabStop = true;
            this.radioButton200MΩ.Text = "200MΩ";
            this.radioButton200MΩ.UseVisualStyleBackColor = true;
            // 
            // radioButton2MΩ
            // 
            this.radioButton2MΩ.AutoSize = true;
            this.radioButton2MΩ.Location = new System.Drawing.Point(383, 24);
            this.radioButton2MΩ.Name = "radioButton2MΩ";
            this.radioButton2MΩ.Size = new System.Drawing.Size(49, 16);
            this.radioButton2MΩ.TabIndex = 9;
            this.radioButton2MΩ.TabStop = true;
            this.radioButton2MΩ.Text = "2MΩ";
            this.radioButton2MΩ.UseVisualStyleBackColor = true;
            // 
            // radioButton200KΩ
            // 
            this.radioButton200KΩ.AutoSize = true;
            this.radioButton200KΩ.Location = new System.Drawing.Point(328, 24);
            this.radioButton200KΩ.Name = "radioButton200KΩ";
            this.radioButton200KΩ.Size = new System.Drawing.Size(58, 16);
            this.radioButton200KΩ.TabIndex = 8;
            this.radioButton200KΩ.TabStop = true;
            this.radioButton200KΩ.Text = "200KΩ";
            this.radioButton200KΩ.UseVisualStyleBackColor = true;
            // 
            // radioButton20KΩ
            // 
            this.radioButton20KΩ.AutoSize = true;
            this.radioButton20KΩ.Location = new System.Drawing.Point(272, 24);
            this.radioButton20KΩ.Name = "radioButton20KΩ";
            this.radioButton20KΩ.Size = new System.Drawing.Size(52, 16);
            this.radioButton20KΩ.TabIndex = 7;
            this.radioButton20KΩ.TabStop = true;
            this.radioButton20KΩ.Text = "20KΩ";
            this.radioButton20KΩ.UseVisualStyleBackColor = true;
            // 
            // radioButton2KΩ
            // 
            this.radioButton2KΩ.AutoSize = true;
            this.radioButton2KΩ.Location = new System.Drawing.Point(220, 22);
            this.radioButton2KΩ.Name = "radioButton2KΩ";
            this.radioButton2KΩ.Size = new System.Drawing.Size(46, 16);
            this.radioButton2KΩ.TabIndex = 6;
            this.radioButton2KΩ.TabStop = true;
            this.radioButton2KΩ.Text = "2KΩ";
            this.radioButton2KΩ.UseVisualStyleBackColor = true;
            // 
            // radioButton200Ω
            // 
            this.radioButton200Ω.AutoSize = true;
            this.radioButton200Ω.Location = new System.Drawing.Point(166, 22);
            this.radioButton200Ω.Name = "radioButton200Ω";
            this.radioButton200Ω.Size = new System.Drawing.Size(50, 16);
            this.radioButton200Ω.TabIndex = 5;
            this.radioButton200Ω.TabStop = true;
            this.radioButton200Ω.Text = "200Ω";
            this.radioButton200Ω.UseVisualStyleBackColor = true;
            // 
            // radioButton20Ω
            // 
            this.radioButton20Ω.AutoSize = true;
            this.radioButton20Ω.Location = new System.Drawing.Point(116, 21);
            this.radioButton20Ω.Name = "radioButton20Ω";
            this.radioButton20Ω.Size = new System.Drawing.Size(44, 16);
            this.radioButton20Ω.TabIndex = 4;
            this.radioButton20Ω.TabStop = true;
            this.radioButton20Ω.Text = "20Ω";
            this.radioButton20Ω.UseVisualStyleBackColor = true;
            // 
            // radioButton2Ω
            // 
            this.radioButton2Ω.AutoSize = true;
            this.radioButton2Ω.Location = new System.Drawing.Point(72, 21);
            this.radioButton2Ω.Name = "radioButton2Ω";
            this.radioButton2Ω.Size = new System.Drawing.Size(38, 16);
            this.radioButton2Ω.TabIndex = 3;
            this.radioButton2Ω.TabStop = true;
            this.radioButton2Ω.Text = "2Ω";
            this.radioButton2Ω.UseVisualStyleBackColor = true;
            // 
            // radioButton200minorΩ
            // 
            this.radioButton200minorΩ.AutoSize = true;
            this.radioButton200minorΩ.Location = new System.Drawing.Point(8, 21);
            this.radioButton200minorΩ.Name = "radioButton200minorΩ";
            this.radioButton200minorΩ.Size = new System.Drawing.Size(61, 16);
            this.radioButton200minorΩ.TabIndex = 2;
            this.radioButton200minorΩ.TabStop = true;
            this.radioButton200minorΩ.Text = "200mΩ";
            this.radioButton200minorΩ.UseVisualStyleBackColor = true;
            // 
            // SettingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(567, 450);
            this.Controls.Add(this.tabControl1);
            this.Name = "SettingForm";
            this.Text = "Setting";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SettingForm_FormClosing);
            this.Load += new System.EventHandler(this.SettingForm_Load);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.tabPage4.ResumeLayout(false);
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.groupBox15.ResumeLayout(false);
            this.groupBox15.PerformLayout();
            this.groupBox14.ResumeLayout(false);
            this.groupBox14.PerformLayout();
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            this.groupBox13.ResumeLayout(false);
            this.groupBox13.PerformLayout();
            this.tabPage5.ResumeLayout(false);
            this.groupBox12.ResumeLayout(false);
            this.groupBox12.PerformLayout();
            this.groupBox11.ResumeLayout(false);
            this.groupBox11.PerformLayout();
            this.groupBox10.ResumeLayout(false);
            this.groupBox10.PerformLayout();
            this.groupBox9.ResumeLayout(false);
            this.groupBox9.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Designer-created control fields. The radio buttons must stay inside their group boxes,
        /// because CheckedRadio and ResistanceButton_Click find selections through each group box's
        /// Controls collection.
        /// </summary>
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox TcpPortTextBox;
        private System.Windows.Forms.TextBox TcpIpTextBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox DeviceSelectComboBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox GpibAddressTextBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox NPLCSelectComboBox;
        private System.Windows.Forms.Button SettingSaveButton;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.ComboBox DeviceSelectCurrentComboBox;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Button SettingSaveCurrentButton;
        private System.Windows.Forms.ComboBox NPLCSelectCurrentComboBox;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox GpibAddressCurrentTextBox;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox SwitchingPortTextBox;
        private System.Windows.Forms.TextBox SwitchingIpTextBox;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.ComboBox DeviceSelectAUXComboBox;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Button SettingSaveAUXButton;
        private System.Windows.Forms.ComboBox NPLCSelectAUXComboBox;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.TextBox GpibAddressAUXTextBox;
        private System.Windows.Forms.ComboBox TcpNPLCCombox;
        private System.Windows.Forms.ComboBox BPSComboBox;
        private System.Windows.Forms.ComboBox ComportComboBox;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.CheckBox MEASCheckBox;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.CheckBox checkBox2;
        private System.Windows.Forms.CheckBox LimitTestCheckBox;
        private System.Windows.Forms.GroupBox groupBox9;
        private System.Windows.Forms.Button ResistanceButton;
        /// <summary>
        /// Main.ResistorIndexOfName receives the Text of these radios, not their field names, so
        /// editing a caption changes the resistor lookup.
        /// </summary>
        private System.Windows.Forms.RadioButton radioButton20MΩ;
        private System.Windows.Forms.RadioButton radioButton1TΩ;
        private System.Windows.Forms.RadioButton radioButton100GΩ;
        private System.Windows.Forms.RadioButton radioButton10GΩ;
        private System.Windows.Forms.RadioButton radioButton2GΩ;
        private System.Windows.Forms.RadioButton radioButton1GΩ;
        private System.Windows.Forms.RadioButton radioButton200MΩ;
        private System.Windows.Forms.RadioButton radioButton2MΩ;
        private System.Windows.Forms.RadioButton radioButton200KΩ;
        private System.Windows.Forms.RadioButton radioButton20KΩ;
        private System.Windows.Forms.RadioButton radioButton2KΩ;
        private System.Windows.Forms.RadioButton radioButton200Ω;
        private System.Windows.Forms.RadioButton radioButton20Ω;
        private System.Windows.Forms.RadioButton radioButton2Ω;
        private System.Windows.Forms.RadioButton radioButton200minorΩ;
        private System.Windows.Forms.GroupBox groupBox12;
        private System.Windows.Forms.RadioButton radioButton6517;
        private System.Windows.Forms.RadioButton radioButton3458;
        private System.Windows.Forms.GroupBox groupBox11;
        private System.Windows.Forms.RadioButton radioButton4Probe;
        private System.Windows.Forms.RadioButton radioButton2Probe;
        private System.Windows.Forms.GroupBox groupBox10;
        private System.Windows.Forms.RadioButton radioButtonCC;
        private System.Windows.Forms.RadioButton radioButtonCV;
        private System.Windows.Forms.RadioButton radioButton2450;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.CheckBox HighAccuracy100uCheckBox;
        private System.Windows.Forms.CheckBox HighAccuracy10uCheckBox;
        private System.Windows.Forms.CheckBox HighAccuracy1uCheckBox;
        private System.Windows.Forms.CheckBox HighAccuracy100nCheckBox;
        private System.Windows.Forms.CheckBox HighAccuracy20nCheckBox;
        private System.Windows.Forms.CheckBox HighAccuracy2nCheckBox;
        private System.Windows.Forms.CheckBox HighAccuracy200pCheckBox;
        private System.Windows.Forms.GroupBox groupBox13;
        /// <summary>
        /// These two radios are the only controls behind Use6517AutoRange; only the Auto one is
        /// read when saving.
        /// </summary>
        private System.Windows.Forms.RadioButton radioButton6517BAutoOFF;
        private System.Windows.Forms.RadioButton radioButton6517BAutoON;
        private System.Windows.Forms.GroupBox groupBox14;
        private System.Windows.Forms.RadioButton radioButton100mA;
        private System.Windows.Forms.RadioButton radioButtonNone;
        private System.Windows.Forms.RadioButton radioButton100nA;
        private System.Windows.Forms.RadioButton radioButton100uA;
        private System.Windows.Forms.RadioButton radioButton10uA;
        private System.Windows.Forms.RadioButton radioButton1uA;
        private System.Windows.Forms.RadioButton radioButton1mA;
        private System.Windows.Forms.RadioButton radioButton10mA;
        private System.Windows.Forms.RadioButton radioButton1A;
        private System.Windows.Forms.GroupBox groupBox15;
        private System.Windows.Forms.CheckBox checkBoxSource200pA;
        private System.Windows.Forms.CheckBox checkBoxSource2nA;
        private System.Windows.Forms.TabPage tabPage5;
    }
}
