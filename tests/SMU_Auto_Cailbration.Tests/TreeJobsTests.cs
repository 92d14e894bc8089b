/*
 * Exercises the main window's sequence tree, device identity and Init features through a
 * MainHarness. Controls are touched only inside h.Ui, so WinForms sees every change on its own
 * thread. Tests act as the user would: EditMode and Pick set the edit box and the three combos
 * before TreeViewAdd, Edit commits a dataGridView2 cell, and Menu fires a tree context-menu entry.
 * Results are read back from treeView1 with Node and Find, from h.Messages, from h.Motiv's
 * Coefficients and Saved, and by sending raw lines with Ask to the TCP port h.Motiv listens on.
 * Settings a test changes are put back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace SMU_Auto_Cailbration.Tests
{
    // Jobs 5, 8, 9, 10 and 11: device identity, Init, the sequence tree and its settings, against the stand-ins.
    public class TreeJobsTests
    {
        [Fact]
        public void IdentityIsWrittenToTheDeviceAndTheTreeIsPrunedForTheModel()
        {
            using (var h = new MainHarness())
            {
                // Adding to the tree needs edit mode, and Aux Voltage is added first so that
                // connecting later has something to prune.
                EditMode(h);
                Pick(h, "Measure", "Aux Voltage");
                h.Click("TreeViewAdd");
                Assert.NotNull(Node(h, "ALL", "Measure", "Aux Voltage"));
                // Pruning for the model happens on connect, so the aux device is swapped before
                // ConnectMotiv and restored in finally whether or not the asserts pass.
                h.Settings.DeviceAux = "keithley 2000";   // Aux 를 지원하지 않는 구성
                try
                {
                    ConnectMotiv(h);
                    // Measure under ALL is gone entirely, not just its Aux Voltage leaf, because
                    // that was its only entry. The Initialization root is pruned too, and
                    // comboBox2 stops offering the category.
                    Assert.Null(Node(h, "ALL", "Measure"));
                    Assert.Null(Node(h, "Initialization", "Measure", "Aux Voltage"));
                    Assert.DoesNotContain("Aux Voltage", h.Ui(() => h.Control<ComboBox>("comboBox2").Items.Cast<string>().ToList()));
                }
                finally { h.Settings.DeviceAux = "keithley 2450"; }

                h.Ui(() =>
                {
                    h.Control<TextBox>("SerialNumberTextBox").Text = "MT0999";
                    h.Control<TextBox>("MACAddressTextBox").Text = "AA:BB:CC:DD:EE:FF";
                    h.Control<TextBox>("USBIDPIDTextBox").Text = "4321";
                    h.Control<TextBox>("USBIDSerialTextBox").Text = "0042";
                });
                // This button writes all four boxes. The wait polls usbid, which comes back as the
                // last two boxes joined by a space; once that matches, the serial and MAC are read
                // back directly.
                h.Click("materialColorIconButton31");
                h.WaitFor(() => Ask(h.Motiv.Port, "usbid") == "4321 0042", 10, "usbid written");
                Assert.Equal("MT0999", Ask(h.Motiv.Port, "fwserial"));
                Assert.Equal("AA:BB:CC:DD:EE:FF", Ask(h.Motiv.Port, "macaddr"));

                // DeviceButton toggles panel4, so the check compares against the visibility before
                // the click rather than a fixed value.
                bool shown = h.Ui(() => h.Control<Panel>("panel4").Visible);
                h.Click("DeviceButton");
                Assert.NotEqual(shown, h.Ui(() => h.Control<Panel>("panel4").Visible));
            }
        }

        [Fact]
        public void FullInitClearsTheCoefficientsAndSavesWhenEepromIsTicked()
        {
            using (var h = new MainHarness())
            {
                // A coefficient is set and saved on the device before connecting, so the Init has
                // to clear both the live table and the saved copy.
                Ask(h.Motiv.Port, "calvin2 2 1.1 0.2");
                Ask(h.Motiv.Port, "save");
                ConnectMotiv(h);
                // With the EEPROM box ticked the Init also saves, which is what leaves Saved
                // empty.
                h.Ui(() => h.Control<CheckBox>("InitEEPROMCheckBox").Checked = true);
                h.Click("InitButton");
                h.WaitFor(() => h.Messages.Contains("교정계수 초기화 완료."), 10, "init done");
                Assert.Empty(h.Motiv.Coefficients);
                Assert.Empty(h.Motiv.Saved);
            }
        }

        [Fact]
        public void SelectiveInitSendsIdentityLinesForTheChosenRanges()
        {
            using (var h = new MainHarness())
            {
                ConnectMotiv(h);
                h.Motiv.Refuse = "save";   // the EEPROM save fails on the device
                // The selection form opens modally, so the click is posted with BeginInvoke and
                // the test polls Application.OpenForms instead of blocking the UI thread.
                h.Form.BeginInvoke(new Action(() => h.Click("SelectInitButton")));
                h.WaitFor(() => Application.OpenForms.OfType<InitSelectForm>().Any(), 10, "the Init selection");
                h.Ui(() =>
                {
                    var form = Application.OpenForms.OfType<InitSelectForm>().Single();
                    var tree = All(form).OfType<TreeView>().Single();
                    Find(tree.Nodes, "Source", "Voltage 2Probe", "2V").Checked = true;
                    Find(tree.Nodes, "Measure", "Current", "200pA", "Minus").Checked = true;
                    // The form has exactly one CheckBox, the EEPROM option; Single throws if that
                    // ever changes.
                    All(form).OfType<CheckBox>().Single().Checked = true;   // EEPROM
                    All(form).OfType<Button>().Single(b => b.Name == "btnRun").PerformClick();
                });
                h.WaitFor(() => h.Messages.Any(m => m.StartsWith("선택 Init 완료")), 10, "selective init done");
                // Two lines are sent and the refused save is the one failure. The device ends with
                // keys calcvamp2 2 and calimin 1, each holding the pair 1 0, parsed with
                // InvariantCulture so that a comma-decimal locale cannot break the check.
                Assert.Contains("선택 Init 완료.\n전송 2건 / 생략 0건 / 실패 1건", h.Messages);
                Assert.Equal(new[] { "calcvamp2 2", "calimin 1" }, h.Motiv.Coefficients.Keys.OrderBy(k => k));
                Assert.All(h.Motiv.Coefficients.Values, v => Assert.Equal(new[] { 1.0, 0.0 }, v.Split(' ').Select(x => double.Parse(x, CultureInfo.InvariantCulture))));
            }
        }

        [Fact]
        public void TheTreeIsBuiltWithTheCombosAndTheMenuSparesTheInitRoot()
        {
            using (var h = new MainHarness())
            {
                EditMode(h);
                // Source/CC/1mA appears in the tree as Source > Current > 1mA with a Test leaf
                // that starts checked. Limit alone, with the other combos left where they fell,
                // adds the four Limit groups.
                Pick(h, "Source", "CC", "1mA");
                h.Click("TreeViewAdd");
                Pick(h, "Limit");
                h.Click("TreeViewAdd");
                Assert.True(h.Ui(() => Node(h, "ALL", "Source", "Current", "1mA", "Test").Checked));
                Assert.Equal(new[] { "Voltage High", "Voltage Low", "Current High", "Current Low" },
                    h.Ui(() => Node(h, "ALL", "Limit").Nodes.Cast<TreeNode>().Select(n => n.Text).ToList()));

                // Deleting 1mA leaves Source with no children, and the tree removes that empty
                // parent as well.
                h.Ui(() => h.Control<TreeView>("treeView1").SelectedNode = Node(h, "ALL", "Source", "Current", "1mA"));
                h.Click("TreeViewDelete");
                Assert.Null(Node(h, "ALL", "Source"));   // 빈 상위 노드도 함께 정리

                // all and init are captured once, so the later checks keep pointing at the same
                // nodes across the menu actions.
                TreeNode all = Node(h, "ALL"), init = Node(h, "Initialization");
                Func<bool[]> leaves = () => Leaves(all).Select(n => n.Checked).ToArray();
                Menu(h, "전체 펼치기");
                // Expand-all opens every branch under ALL but leaves Initialization collapsed.
                // Collapse-all is then checked with init expanded by hand, to show it is spared
                // there too.
                Assert.True(h.Ui(() => all.Nodes.Cast<TreeNode>().All(n => n.IsExpanded) && !init.IsExpanded));
                h.Ui(() => init.Expand());
                Menu(h, "전체 접기");
                Assert.True(h.Ui(() => !all.IsExpanded && init.IsExpanded));
                Menu(h, "전체 체크");                       // 모두 체크돼 있었으므로 전체 해제
                Assert.All(h.Ui(leaves), Assert.False);
                Menu(h, "전체 체크");
                Assert.All(h.Ui(leaves), Assert.True);
                // The Initialization leaves stay unchecked through both check-all clicks.
                Assert.DoesNotContain(true, h.Ui(() => Leaves(init).Select(n => n.Checked).ToList()));
                Menu(h, "Test만 체크");
                // The Test-only entry leaves exactly the leaves named Test checked.
                Assert.True(h.Ui(() => Leaves(all).All(n => n.Checked == (n.Text == "Test"))));
            }
        }

        [Fact]
        public void EditedItemAndTestSettingsAreKeptForTheNextRun()
        {
            using (var h = new MainHarness())
            {
                // A fresh AppSettings supplies the default 1mA calibration settings that finally
                // uses to undo the edits.
                var defaults = new AppSettings();
                try
                {
                    EditMode(h);
                    Pick(h, "Limit", "CV High Limit", "1mA");
                    h.Click("TreeViewAdd");
                    // With the 1mA range node selected, dataGridView2 shows the item's settings,
                    // and each Edit commits one row.
                    h.Ui(() => h.Control<TreeView>("treeView1").SelectedNode = Node(h, "ALL", "Limit", "Current High", "1mA"));
                    Edit(h, "Delay", "20");
                    Edit(h, "Voltage Limit Step (V)", "0.5");
                    Edit(h, "Current High Limit 1 (A)", "0.0004");
                    Edit(h, "Switch Resistor", "2KΩ");
                    Edit(h, "Voltage Range", "20V");

                    var item = (CalibrationItem)h.Call("GetItemForNode", "Limit", "CV High Limit", "1mA");
                    // Delay lands as the int SourceDelay while the other values stay strings. The
                    // resistor and fixed range come back through the private lookups reached with
                    // h.Call.
                    Assert.Equal(new object[] { 20, "0.5", "0.0004", "2KΩ", "20V" }, new object[] { item.SourceDelay, item.LimitStep, item.TargetDac1,
                        h.Call("CurrentResistorName", item), h.Call("FixedOppositeRange", item) });

                    // Selecting the Test leaf switches the grid to the test settings. Current High
                    // Limit 1 now lands in Points[0] of the TestConfig stored under the key that
                    // finally removes.
                    h.Ui(() => h.Control<TreeView>("treeView1").SelectedNode = Node(h, "ALL", "Limit", "Current High", "1mA", "Test"));
                    Edit(h, "Delay", "30");
                    Edit(h, "Tolerance (%)", "0.5");
                    Edit(h, "Current High Limit 1 (A)", "0.0002");
                    var cfg = (TestConfig)h.Call("GetOrCreateTestConfig", "Limit", "CV High Limit", "1mA");
                    Assert.Equal(new[] { "30", "0.5", "0.0002" }, new[] { cfg.StableDelay, cfg.TolerancePercent, cfg.Points[0] });
                }
                finally
                {
                    h.Settings.CalSettings["1mA"] = defaults.CalSettings["1mA"];
                    h.Settings.TestSettings.Remove("Limit::CV High Limit::1mA");
                    h.Settings.SwitchResistors.Clear();
                    h.Settings.FixedRanges.Clear();
                }
            }
        }

        private static void ConnectMotiv(MainHarness h)
        {
            h.Click("MOTiVConnectionButton");
            // A filled model name shows the connection has finished. Tests wait on it before
            // checking anything that connecting changes.
            h.WaitFor(() => h.Control<TextBox>("ModelNameTextBox").Text != "", 10, "the model name");
        }

        private static void EditMode(MainHarness h) => h.Ui(() => h.Control<CheckBox>("EditCheckBox").Checked = true);

        // comboBox1/2/3 as the user picks them; a null leaves the combo on what it fell to.
        private static void Pick(MainHarness h, string group, string category = null, string range = null) => h.Ui(() =>
        {
            h.Control<ComboBox>("comboBox1").SelectedItem = group;
            if (category != null) h.Control<ComboBox>("comboBox2").SelectedItem = category;
            if (range != null) h.Control<ComboBox>("comboBox3").SelectedItem = range;
        });

        private static IEnumerable<TreeNode> Leaves(TreeNode n) =>
            n.Nodes.Count == 0 ? new[] { n } : n.Nodes.Cast<TreeNode>().SelectMany(Leaves);

        private static void Menu(MainHarness h, string text) => h.Ui(() =>
            h.Control<TreeView>("treeView1").ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == text).PerformClick());

        // dataGridView2's value cell on the row with this label, typed (or picked) and committed as the user does.
        private static void Edit(MainHarness h, string label, string value) => h.Ui(() =>
        {
            var grid = h.Control<DataGridView>("dataGridView2");
            // The row is found by its label in column 0, and the value cell is column 1. Single
            // throws if the label is missing or repeated.
            grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => (r.Cells[0].Value as string) == label).Cells[1];
            Assert.True(grid.BeginEdit(true), "not editable: " + label);
            // Combo cells are set through SelectedItem, so the value must match an item exactly,
            // as 2KΩ or 20V do. Text cells take the typed string.
            if (grid.EditingControl is ComboBox combo) combo.SelectedItem = value; else grid.EditingControl.Text = value;
            Assert.True(grid.EndEdit(), "not committed: " + label);
        });

        private static TreeNode Node(MainHarness h, params string[] path) =>
            h.Ui(() => Find(h.Control<TreeView>("treeView1").Nodes, path));

        /// <summary>
        /// Walks the path one level at a time, matching only direct children by exact text. It
        /// returns null as soon as a step has no match, and also for an empty path.
        /// </summary>
        private static TreeNode Find(TreeNodeCollection nodes, params string[] path)
        {
            TreeNode n = null;
            foreach (string text in path)
            {
                n = nodes.Cast<TreeNode>().FirstOrDefault(x => x.Text == text);
                if (n == null) return null;
                nodes = n.Nodes;
            }
            return n;
        }

        private static IEnumerable<Control> All(Control c) =>
            c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        // One line to the MOTiV stand-in on a link of its own, its reply back.
        private static string Ask(int port, string line)
        {
            // Each call opens a new connection separate from the window's own link. The reply is
            // the first line read back, and the client is closed after it.
            using (var c = new TcpClient("127.0.0.1", port))
            {
                var s = c.GetStream();
                var w = new StreamWriter(s) { NewLine = "\n", AutoFlush = true };
                w.WriteLine(line);
                return new StreamReader(s).ReadLine();
            }
        }
    }
}
