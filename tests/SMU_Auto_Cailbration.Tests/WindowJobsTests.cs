/*
 * Tests the window's title bar, connection panels, settings dialog, manual switch plan and exit
 * through MainHarness. Title-bar actions use real pointer events from xdotool, aimed at the screen
 * centre of the named control. Modal dialogs are opened by posting the button click with
 * BeginInvoke and then found through Application.OpenForms. Private state such as _panelConnected
 * or sensor is read with h.Field. Saved results are checked by parsing settings.json next to the
 * test binary, and changed settings are reset afterward.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using SMU_Auto_Cailbration.Switching;
using Xunit;

namespace SMU_Auto_Cailbration.Tests
{
    // Jobs 2, 4, 6, 7 and 19: the window, one device's link and address, the settings dialog, the manual switch plan, exit.
    public class WindowJobsTests
    {
        /// <summary>
        /// The file beside the running assembly that the tests read back after the dialog closes or
        /// the window exits.
        /// </summary>
        private static readonly string SettingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json");

        // The mouse as the user moves it, on the X display the window is on (no window manager: form = root coordinates).
        private static void Mouse(string args)
        {
            // Runs xdotool and waits for it to finish, so each gesture is complete before the test
            // starts polling.
            using (var p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
                p.WaitForExit();
        }

        private static string At(MainHarness h, string field) => h.Ui(() =>
        {
            var c = h.Field<Control>(field);
            Point p = c.PointToScreen(new Point(c.Width / 2, c.Height / 2));
            // Returns a command fragment that moves to the control's centre and pauses 0.3 s, so a
            // click or drag can be appended to it.
            return $"mousemove {p.X} {p.Y} sleep 0.3";
        });

        private static void WaitClosed(MainHarness h)
        {
            // Polls up to 100 times at 100 ms, about ten seconds, before failing.
            for (int i = 0; i < 100 && !h.Form.IsDisposed; i++) Thread.Sleep(100);
            Assert.True(h.Form.IsDisposed, "the window did not close");
        }

        // Opens the settings dialog as the Setting button does (modal: the click returns when it closes).
        private static SettingForm OpenSettings(MainHarness h)
        {
            h.Form.BeginInvoke(new Action(() => h.Click("SettingButton")));
            h.WaitFor(() => Application.OpenForms.OfType<SettingForm>().Any(), 10, "the settings dialog");
            return h.Ui(() => Application.OpenForms.OfType<SettingForm>().Single());
        }

        // The dialog's own close (its FormClosing saves); waits until the Setting button's handler has disposed it.
        private static void CloseSettings(MainHarness h, SettingForm dlg)
        {
            h.Ui(dlg.Close);
            h.WaitFor(() => dlg.IsDisposed, 10, "the settings dialog closed");
        }

        private static T Find<T>(Control parent, string name) where T : Control =>
            (T)parent.Controls.Find(name, true).Single();

        [Fact]
        public void TitleBarMaximisesRestoresDragsAndCloses()
        {
            using (var h = new MainHarness())
            {
                var start = new Rectangle(20, 40, 1200, 760);   // within the smallest screen (xvfb-run: 1280x1024)
                h.Ui(() => h.Form.Bounds = start);
                Mouse(At(h, "_titleMax") + " click 1");
                // Maximising must match the working area of the form's screen, not the full screen
                // bounds.
                h.WaitFor(() => h.Form.Bounds == Screen.FromControl(h.Form).WorkingArea, 10, "maximised");
                // A double-click on the title label must restore exactly the bounds held before
                // maximising.
                Mouse(At(h, "titleLabel") + " click --repeat 2 --delay 100 1");
                h.WaitFor(() => h.Form.Bounds == start, 10, "restored by a double-click");

                // Press, a 40,30 relative move and release, with pauses between so the drag
                // handlers see each step. The window should move by the same offset.
                Mouse(At(h, "titleLabel") + " mousedown 1 sleep 0.5 mousemove_relative 40 30 sleep 0.5 mouseup 1");
                h.WaitFor(() => h.Form.Location == start.Location + new Size(40, 30), 10, "dragged");

                Mouse(At(h, "_titleClose") + " click 1");
                WaitClosed(h);
            }
        }

        [Fact]
        public void EachPanelTogglesItsOwnLinkAndAnEditedPortIsUsed()
        {
            using (var h = new MainHarness())
            using (var other = new Bench.Motiv(h.Wiring, 0))
            {
                // A second MOTiV is started on a port of its own and the harness's one is
                // disposed, so connecting can succeed only through the port typed into
                // MOTiVPortTextBox.
                other.Start();
                h.Motiv.Dispose();   // only the edited port answers now
                h.Ui(() => h.Control<TextBox>("MOTiVPortTextBox").Text = other.Port.ToString());
                // Typing in the port box writes straight through to Settings.Port.
                Assert.Equal(other.Port.ToString(), h.Settings.Port);

                var connected = h.Field<Dictionary<Panel, bool>>("_panelConnected");
                foreach (var (panel, button) in new[] { ("MOTiVPanel", "MOTiVConnectionButton"), ("SwitchingPanel", "SwitchingConnectionButton"),
                    ("VoltagePanel", "VoltageConnectionButton"), ("LowCurrentPanel", "LowCurrentConnectionButton"), ("AuxPanel", "AUXConnectionButton") })
                {
                    var p = h.Control<Panel>(panel);
                    h.Click(button);
                    // Each connect must flag only its own panel. Disconnecting before the next
                    // panel keeps the count of connected panels at one.
                    h.WaitFor(() => connected[p] && connected.Count(c => c.Value) == 1, 10, panel + " connected alone");
                    h.Click(button);
                    h.WaitFor(() => !connected[p], 10, panel + " disconnected");
                }
            }
        }

        [Fact]
        public void SettingsDialogKeepsChangesAndShowsThemInTheLabels()
        {
            using (var h = new MainHarness())
            {
                // The original MEAS state is kept so the test can flip it and restore it.
                bool meas = h.Settings.UseMeasCommands;
                var dlg = OpenSettings(h);
                string port = h.Ui(() =>
                {
                    Find<ComboBox>(dlg, "DeviceSelectComboBox").SelectedItem = "keithley 2000";
                    Find<ComboBox>(dlg, "NPLCSelectComboBox").SelectedIndex = 2;
                    Find<CheckBox>(dlg, "MEASCheckBox").Checked = !meas;
                    var ports = Find<ComboBox>(dlg, "ComportComboBox");
                    // The last listed port is chosen. With no ports listed the index becomes -1
                    // and the item null, hence the port ?? "" comparison below.
                    ports.SelectedIndex = ports.Items.Count - 1;
                    return (string)ports.SelectedItem;
                });
                CloseSettings(h, dlg);
                // label15 shows the chosen voltmeter once the dialog's close has been handled.
                h.WaitFor(() => h.Control<Label>("label15").Text == "keithley 2000", 10, "the voltmeter label");

                var saved = JObject.Parse(File.ReadAllText(SettingsFile));
                Assert.Equal("keithley 2000", (string)saved["Device"]);
                Assert.Equal(2, (int)saved["NplcIndex_Voltage"]);
                Assert.Equal(!meas, (bool)saved["UseMeasCommands"]);
                Assert.Equal(port ?? "", (string)saved["SensorPortName"]);
                // Puts the device selection back at index 0 and restores the MEAS flag for later
                // tests.
                h.Settings.SelectDeviceIndex = 0;
                h.Settings.UseMeasCommands = meas;
            }
        }

        [Fact]
        public void ResistanceButtonMovesTheBoardToTheManualPlan()
        {
            using (var h = new MainHarness())
            {
                h.Click("SwitchingConnectionButton");
                // The switching board is connected first, and the test waits on isSwitchConnected
                // before opening the dialog.
                h.WaitFor(() => h.Field<bool>("isSwitchConnected"), 10, "the board");
                var dlg = OpenSettings(h);
                var button = h.Ui(() => Find<Button>(dlg, "ResistanceButton"));
                h.Ui(() =>
                {
                    ((TabControl)button.Parent.Parent).SelectedTab = (TabPage)button.Parent;   // the "Switch Test" page
                    // These four radio buttons set the manual choices, and the expected plan is
                    // built from the same choices with Main.BuildManualSwitchPlan.
                    foreach (string name in new[] { "radioButtonCV", "radioButton4Probe", "radioButton3458", "radioButton200Ω" })
                        Find<RadioButton>(dlg, name).Checked = true;
                    button.PerformClick();
                });
                var plan = Main.BuildManualSwitchPlan(false, true, Main.ManualDmm.D3458, Main.ResistorIndexOfName("200Ω"));
                // The wait needs the button re-enabled and the board's relay bitmap equal to the
                // one Protocol derives from that plan.
                h.WaitFor(() => button.Enabled && h.Board.Bitmap.SequenceEqual(Protocol.ChannelBitmap(plan)), 10, "the board's relays");
                Assert.Empty(h.Messages);   // no "스위치 설정 실패" box
                CloseSettings(h, dlg);
            }
        }

        [Fact]
        public void ExitSavesSettingsAndReleasesTheSensor()
        {
            using (var h = new MainHarness())
            {
                h.ConnectAll();
                // Every device is connected and settings.json deleted, so the file read later can
                // only come from saving on exit.
                File.Delete(SettingsFile);
                h.Ui(() => h.Control<ComboBox>("MOTiVNPLCComboBox").SelectedIndex = 3);
                // The sensor and the board session are captured before closing so they can be
                // inspected after the form is disposed.
                var sensor = h.Field<THSensor>("sensor");
                var board = h.Field<ConnectionSession>("switchSession");
                h.Ui(h.Form.Close);
                WaitClosed(h);

                Assert.Equal(3, (int)JObject.Parse(File.ReadAllText(SettingsFile))["SmuNplcIndex"]);
                Assert.False(board.IsConnected);   // its receiver thread would otherwise report to the closed window
                // The sensor's private port field, read by reflection, must be null after exit.
                Assert.Null(typeof(THSensor).GetField("port", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sensor));
            }
        }
    }
}
