/*
 * Runs test sequences through the main form using the harness and the bench wiring object. The
 * tests check the stored results, grid rows, saved settings file, tree status, stop and close
 * behaviour, snapshot window, clear, spreadsheet export and live readouts. Most tests follow the
 * same steps: write a TestConfig under a "Function::Mode::Range" key, add that range to the tree,
 * check its Test leaves, click Start, and wait on the form's private running flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Newtonsoft.Json;
using Xunit;

namespace SMU_Auto_Cailbration.Tests
{
    // Jobs 13-18: a test run and what goes with it (stop, preview, clear, export, live readouts), through Main.
    public class RunJobsTests
    {
        /// <summary>
        /// The key splits on "::" into function, mode and range, so Plan can take the range name
        /// from index 2.
        /// </summary>
        private const string Key2V = "Source::CV 2p::2V";

        // Adds ranges to the tree as a user does in Edit mode, then checks only the Test leaves (tree menu "Test만 체크").
        private static void AddTestLeaves(MainHarness h, params string[] ranges)
        {
            foreach (string range in ranges) h.AddToTree("Source", "CV 2p", range);
            h.Call("CheckTestLeavesOnly");
        }

        // A short plan for Source CV 2p: two points, tolerance 0 % + 2 mV; the point delay comes from StableDelay.
        private static TestConfig Plan(MainHarness h, string key, string delayMs, List<TestPointResult> results = null)
        {
            // The tolerance is 0 % of the reading plus a fixed 0.002 V, so every point's allowed
            // error is 2 mV.
            var tc = new TestConfig { StableDelay = delayMs, PointCount = 2, TolerancePercent = "0", ToleranceOffset = "0.002" };
            if (results != null)
            {
                // For "Source::CV 2p::2V", index 2 is "2V", and trimming the V gives the points
                // "-2" and "2".
                string range = key.Split(new[] { "::" }, StringSplitOptions.None)[2];
                tc.Points = new List<string> { "-" + range.TrimEnd('V'), range.TrimEnd('V') };
                tc.Results = results;
                tc.OverallResult = "FAIL";
            }
            h.Settings.TestSettings[key] = tc;
            return tc;
        }

        /// <summary>
        /// These are the stored points for the clear and report tests. Errors of 1.4 mV and 3.4 mV
        /// against the 2 mV band give a pass and a fail, and the percentages are error over
        /// allowed: 0.0014/0.002 = 70 % and 0.0034/0.002 = 170 %.
        /// </summary>
        private static List<TestPointResult> StoredResults() => new List<TestPointResult>
        {
            new TestPointResult { Reference = "-2.0014", Motiv = "-2", Allowed = "0.002", Error = "0.0014", ErrorPercent = "70.000", Pass = true },
            new TestPointResult { Reference = "2.0034", Motiv = "2", Allowed = "0.002", Error = "0.0034", ErrorPercent = "170.000", Pass = false },
        };

        private static void Start(MainHarness h)
        {
            h.Click("StartButton");
            // The click returns before the running flag is set, so the flag is polled for up to 10
            // s.
            h.WaitFor(() => h.Field<bool>("_calRunning"), 10, "run start");
        }

        private static void WaitOutputOn(MainHarness h) =>
            h.WaitFor(() => { lock (h.Wiring.Sync) return h.Wiring.Output != 0; }, 10, "output on");

        private static void WaitRunEnd(MainHarness h, int seconds) =>
            h.WaitFor(() => !h.Field<bool>("_calRunning"), seconds, "run end");

        // The leaf under ALL / Source / Voltage 2Probe / range (call on the UI thread).
        private static TreeNode Leaf(MainHarness h, string range, string kind) =>
            h.Control<ModernTreeView>("treeView1").Nodes.Cast<TreeNode>().First(n => n.Text == "ALL").Nodes[0].Nodes[0].Nodes
                .Cast<TreeNode>().First(n => n.Text == range).Nodes.Cast<TreeNode>().First(n => n.Text == kind);

        /// <summary>
        /// Finds the first row whose first cell equals the label and returns its second cell as a
        /// string, or null if that cell holds no string.
        /// </summary>
        private static string Cell(MainHarness h, DataGridView grid, string label) => h.Ui(() =>
            grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[0].Value == label).Cells[1].Value as string);

        [Fact]
        public void TestRunSourcesAndReadsEveryPointAndKeepsTheVerdict()
        {
            using (var h = new MainHarness())
            {
                h.ConnectAll();
                var tc = Plan(h, Key2V, "10");
                // The custom start and end replace the plan's range, so the two points become -1
                // and 1.5, as the test asserts below.
                tc.CustomStart = "-1";
                tc.CustomEnd = "1.5";
                AddTestLeaves(h, "2V");
                h.Ui(() => h.Control<CheckBox>("MeasureTestSoftwareCheckBox").Checked = true);   // Custom Test Range
                Start(h);
                WaitRunEnd(h, 30);

                // Each point is sourced by the MOTiV (its own gain/offset on the 2 V range) and read by the 3458A.
                double[] points = { -1, 1.5 };
                Assert.Equal(new[] { "-1", "1.5" }, tc.Points);
                Assert.Equal(2, tc.Results.Count);
                for (int i = 0; i < 2; i++)
                {
                    // The true level is the point times the source gain, plus twice the source
                    // offset. The reference is the meter's reading of that level, and the error is
                    // its distance from the nominal point.
                    double truth = points[i] * Bench.Wiring.MotivSourceGain + Bench.Wiring.MotivSourceOffset * 2;
                    Assert.Equal(Bench.Wiring.MeterReading(truth), double.Parse(tc.Results[i].Reference), 5);
                    Assert.Equal(Math.Abs(Bench.Wiring.MeterReading(truth) - points[i]), double.Parse(tc.Results[i].Error), 5);
                }
                // |error| 0.0002 V passes the 2 mV band, 0.0028 V does not.
                Assert.Equal(new[] { true, false }, tc.Results.Select(r => r.Pass));
                Assert.Equal("FAIL", tc.OverallResult);

                var grid = h.Control<DataGridView>("dataGridView2");
                // The grid shows a point's error with its percentage in brackets, so a 2.8 mV
                // error is shown with 140 % after it.
                Assert.Equal(tc.Results[1].Error + " (" + tc.Results[1].ErrorPercent + "%)", Cell(h, grid, "Error 2 (V)"));
                Assert.Equal("FAIL", Cell(h, grid, "Overall Result"));
                var saved = JsonConvert.DeserializeObject<AppSettings>(
                    File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json")));
                Assert.Equal(new[] { true, false }, saved.TestSettings[Key2V].Results.Select(r => r.Pass));
                Assert.Equal(ModernTreeView.NodeRunStatus.Error,
                    h.Ui(() => h.Control<ModernTreeView>("treeView1").GetNodeStatus(Leaf(h, "2V", "Test"))));
            }
        }

        [Fact]
        public void StopEndsTheRunWithTheOutputOffAndClosingIsRefusedWhileRunning()
        {
            using (var h = new MainHarness())
            {
                h.ConnectAll();
                // The 5000 ms point delay keeps the run busy long enough for the close and the
                // stop to arrive while it is still running.
                Plan(h, Key2V, "5000");
                AddTestLeaves(h, "2V");

                Start(h);
                WaitOutputOn(h);
                // Closing during a run is refused. The form stays undisposed, logs that the
                // sequence is stopping, and the run then ends with the output at 0.
                h.Ui(() => h.Form.Close());
                Assert.False(h.Ui(() => h.Form.IsDisposed));
                Assert.Contains(h.Messages, m => m.Contains("교정 시퀀스를 중단하는 중입니다"));
                WaitRunEnd(h, 5);
                Assert.Equal(0, h.Wiring.Output);

                // A second run on the same form checks that the Stop button also turns the output
                // off and leaves no results for the stopped range.
                Start(h);
                WaitOutputOn(h);
                h.Click("StopButton");
                WaitRunEnd(h, 5);
                Assert.Equal(0, h.Wiring.Output);
                Assert.Empty(h.Settings.TestSettings[Key2V].Results);
            }
        }

        [Fact]
        public void AReadFailureInAnAuxTestTurnsThe2450OffBeforeTheNextItem()
        {
            using (var h = new MainHarness())
            {
                h.ConnectAll();
                // The aux range gets a short plan of its own, and the 2V plan's long delay keeps
                // the run going after the aux failure.
                h.Settings.TestSettings["Measure::Aux Voltage::1V"] = new TestConfig { StableDelay = "10", PointCount = 2 };
                Plan(h, Key2V, "5000");
                h.AddToTree("Measure", "Aux Voltage", "1V");
                AddTestLeaves(h, "2V");
                // Which query is refused depends on the UseMeasCommands setting, so both command
                // forms are covered.
                h.Motiv.Refuse = h.Settings.UseMeasCommands ? ":MEAS:PD?" : ":READ:PD?";   // the MOTiV fails the PD read

                Start(h);
                var tree = h.Control<ModernTreeView>("treeView1");
                TreeNode auxTest = h.Ui(() => tree.Nodes.Cast<TreeNode>().First(n => n.Text == "ALL").Nodes.Cast<TreeNode>().First(n => n.Text == "Measure")
                    .Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "Test"));
                h.WaitFor(() => tree.GetNodeStatus(auxTest) == ModernTreeView.NodeRunStatus.Error, 20, "the aux test to fail");
                // The run goes on with the next item, and the 2450 no longer sources.
                Assert.True(h.Field<bool>("_calRunning"));
                // The SMU level is read under the wiring lock, and 0 shows that sourcing was
                // switched off after the failed read.
                lock (h.Wiring.Sync) Assert.Equal(0, h.Wiring.SmuLevel);

                h.Click("StopButton");
                WaitRunEnd(h, 5);
            }
        }

        [Fact]
        public void DoubleClickOnAnotherRangeDuringARunShowsItsRows()
        {
            using (var h = new MainHarness())
            {
                h.ConnectAll();
                Plan(h, Key2V, "5000");
                // The 20V range gets a short plan, while the 2V item's 5 s delay keeps the run
                // busy as the 20V rows are requested.
                Plan(h, "Source::CV 2p::20V", "10");
                AddTestLeaves(h, "2V", "20V");

                Start(h);
                h.Ui(() =>
                {
                    var tree = h.Control<ModernTreeView>("treeView1");
                    TreeNode test20 = Leaf(h, "20V", "Test");
                    // The protected OnNodeMouseDoubleClick is invoked by reflection to raise the
                    // same event a left-button double-click on the 20V Test leaf would.
                    typeof(TreeView).GetMethod("OnNodeMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(tree, new object[] { new TreeNodeMouseClickEventArgs(test20, MouseButtons.Left, 2, 0, 0) });
                });
                Assert.True(h.Ui(() => h.Field<Form>("_snapshotForm").Visible));
                var snapshot = h.Field<DataGridView>("_snapshotGrid");
                Assert.Equal("Test: Source - Voltage 2Probe - 20V", h.Ui(() => snapshot.Rows[0].Cells[0].Value));
                // The second step reads "20", so the snapshot shows the requested range and not
                // the one that is running.
                Assert.Equal("20", Cell(h, snapshot, "Voltage Source Step 2 (V)"));

                h.Click("StopButton");
                WaitRunEnd(h, 5);
            }
        }

        [Fact]
        public void ClearWipesStoredResultsAndTheShownValues()
        {
            using (var h = new MainHarness())
            {
                // No connection is needed here, because the results and a calibration entry are
                // put straight into the settings. Selecting the leaf then makes dataGridView2 show
                // them.
                Plan(h, Key2V, "10", StoredResults());
                h.Settings.CalResults["CV_Source_2P|2V||"] = new CalResult { Ratio = 1.001, Status = "Done" };
                AddTestLeaves(h, "2V");
                h.Ui(() => h.Control<ModernTreeView>("treeView1").SelectedNode = Leaf(h, "2V", "Test"));
                var grid = h.Control<DataGridView>("dataGridView2");
                // The grid shows the stored FAIL before the clear, so the empty cells afterwards
                // prove the clear reached the display.
                Assert.Equal("FAIL", Cell(h, grid, "Overall Result"));

                h.Click("ClearButton");
                Assert.Empty(h.Settings.CalResults);
                Assert.Empty(h.Settings.TestSettings[Key2V].Results);
                Assert.Equal("", Cell(h, grid, "Error 1 (V)"));
                Assert.Equal("", Cell(h, grid, "Overall Result"));
            }
        }

        [Fact]
        public void SaveReportWritesTheThreeSheetsWithTheResults()
        {
            using (var h = new MainHarness())
            {
                Plan(h, Key2V, "10", StoredResults());
                h.Settings.CalResults["CV_Source_2P|2V||"] = new CalResult { Dmm1 = 1.8, Dmm2 = 0.2, Ratio = 1.001, Offset = -0.0005, Status = "Done" };
                AddTestLeaves(h, "2V");
                string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");

                // The click opens a modal save dialog, so it is posted with BeginInvoke and the
                // harness then waits for the dialog by its title.
                h.Form.BeginInvoke(new Action(() => h.Click("SaveReportButton")));
                Form dialog = h.OpenDialog("Save As");
                h.Ui(() =>
                {
                    // The file name box is the combo box whose text starts with the default
                    // CalReport_ name. Typing the temp path into it and clicking Save writes the
                    // report to that path.
                    MainHarness.Descendants(dialog).OfType<ComboBox>().First(c => c.Text.StartsWith("CalReport_")).Text = path;
                    MainHarness.Descendants(dialog).OfType<Button>().First(b => b.Text == "Save").PerformClick();
                });
                h.WaitFor(() => { lock (h.Messages) return h.Messages.Any(m => m.Contains("결과지를 저장했습니다")); }, 10, "saved message");

                // An .xlsx file is a zip of XML parts, so the sheet names and cells are read
                // straight from the archive.
                using (var zip = ZipFile.OpenRead(path))
                {
                    XNamespace ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
                    XDocument Part(string name) { using (var st = zip.GetEntry(name).Open()) return XDocument.Load(st); }
                    Assert.Equal(new[] { "Test 결과", "교정값", "장비 정보" },
                        Part("xl/workbook.xml").Descendants(ns + "sheet").Select(e => (string)e.Attribute("name")));
                    // Rows keeps only the rows whose first cell is the mode label. So Rows(1)[1]
                    // is the second test point, and Rows(1)[2] is the overall row.
                    string[][] Rows(int sheet) => Part($"xl/worksheets/sheet{sheet}.xml").Descendants(ns + "row")
                        .Select(r => r.Elements(ns + "c").Select(c => c.Value).ToArray()).Where(r => r.FirstOrDefault() == "Source Voltage 2Probe").ToArray();
                    // The stored "170.000" is written as the number 170, and the failed point's
                    // flag is written as "Fail".
                    Assert.Equal(new[] { "Source Voltage 2Probe", "2V", "V", "2", "2.0034", "2", "0.0034", "0.002", "170", "Fail" }, Rows(1)[1]);
                    Assert.Equal(new[] { "종합", "FAIL" }, Rows(1)[2].Skip(3));
                    Assert.Equal(new[] { "Source Voltage 2Probe", "2V", "V", "1.8", "0.2", "0", "0", "1.001", "-0.0005", "Done" }, Rows(2)[0]);
                }
                File.Delete(path);
                h.Settings.CalResults.Remove("CV_Source_2P|2V||");
            }
        }

        [Fact]
        public void LiveReadoutsRefreshAndTheElapsedTimeCountsDuringARun()
        {
            using (var h = new MainHarness())
            {
                h.ConnectAll();
                var dot = h.Field<StatusDotPanel>("_sensorDot");
                var colors = new List<Color>();
                // Each invalidation of the dot records its colour at that moment, which builds the
                // sequence that the blink check reads at the end.
                h.Ui(() => dot.Invalidated += (s, e) => colors.Add(dot.DotColor));
                lock (h.Wiring.Sync) { h.Wiring.Temperature = 30.1; h.Wiring.Humidity = 55.5; }
                // With a 1000 ms delay per point, the run lasts long enough for the elapsed clock
                // to pass two seconds.
                Plan(h, Key2V, "1000");
                AddTestLeaves(h, "2V");

                Start(h);
                // The hh:mm:ss text sorts ordinally, so it compares at or above "00:00:02" once
                // two seconds have passed.
                h.WaitFor(() => h.Field<bool>("_calRunning") && string.CompareOrdinal(h.Control<TextBox>("TimeTextBox").Text, "00:00:02") >= 0,
                    10, "elapsed time 2 s during the run");
                WaitRunEnd(h, 10);
                // The 3458A's last reading (point +2 V) stays on the DMM display.
                Assert.Equal(Bench.Wiring.MeterReading(2 * Bench.Wiring.MotivSourceGain + Bench.Wiring.MotivSourceOffset * 2),
                    double.Parse(h.Control<TextBox>("DMMTextBox").Text), 6);

                // The 5 s sensor poll shows the new values and blinks the dot bright, then back to green.
                h.WaitFor(() => h.Control<Label>("TemperatureLabel").Text == "30.1 ℃" && h.Control<Label>("HumidityLabel").Text == "55.5 %",
                    10, "sensor refresh");
                Color blink = Color.FromArgb(0x81, 0xE6, 0x84), green = Color.FromArgb(0x43, 0xA0, 0x47);
                // Passes once a green entry follows the first bright one, which means the dot went
                // bright and then back to green.
                h.WaitFor(() => colors.SkipWhile(c => c != blink).Contains(green), 2, "dot blink");
            }
        }
    }
}
