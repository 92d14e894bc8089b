using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SMU_Auto_Cailbration.Switching;
using Xunit;
using W = Bench.Wiring;

namespace SMU_Auto_Cailbration.Tests
{
    // Job 12: Run calibration on checked Calibration leaves, against the stand-in bench.
    public class CalibrationRunTests
    {
        // What the bench's fixed errors make of a two-point calibration (fullScale: the range the error's offset scales with).
        // Sourced items fit target = ratio·DMM + offset; measure items fit DMM = ratio·MOTiV + offset.
        private static (double ratio, double offset) Source(double fullScale) =>
            (1 / (W.MotivSourceGain * W.MeterGain),
             -(W.MotivSourceOffset * fullScale * W.MeterGain + W.MeterOffset) / (W.MotivSourceGain * W.MeterGain));

        /// <summary>
        /// Solving MOTiV = MotivMeasureGain·x + MotivMeasureOffset·fullScale and DMM = MeterGain·x
        /// + MeterOffset for DMM in terms of MOTiV gives these two terms; Source is the same
        /// inversion with the target on the left.
        /// </summary>
        private static (double ratio, double offset) Measure(double fullScale) =>
            (W.MeterGain / W.MotivMeasureGain, W.MeterOffset - W.MeterGain * W.MotivMeasureOffset * fullScale / W.MotivMeasureGain);

        /// <summary>
        /// The ratio must match within 1e-9 absolute, the offset within one part per million of the
        /// expected offset. An expected offset of exactly zero therefore passes only on an exact
        /// match.
        /// </summary>
        private static void Near((double ratio, double offset) expected, double ratio, double offset, string what)
        {
            Assert.True(Math.Abs(ratio - expected.ratio) <= 1e-9, $"{what} ratio {ratio:R} vs {expected.ratio:R}");
            Assert.True(Math.Abs(offset - expected.offset) <= 1e-6 * Math.Abs(expected.offset), $"{what} offset {offset:R} vs {expected.offset:R}");
        }

        // "<slope> <offset>" the stand-in holds for a coefficient word and range index.
        private static void Held(MainHarness h, string key, (double ratio, double offset) expected)
        {
            Assert.True(h.Motiv.Saved.TryGetValue(key, out string line), key + " not saved");
            // The saved line is split on single spaces and parsed with the invariant culture, so
            // "1.5" reads the same on any PC; v[0] is the slope and v[1] the offset.
            double[] v = line.Split(' ').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            Near(expected, v[0], v[1], key);
        }

        private static void Shorten(object config)
        {
            foreach (PropertyInfo p in config.GetType().GetProperties().Where(p => p.PropertyType == typeof(string)))
            {
                // Only string properties are touched, matched by name. Every delay becomes "10"
                // and every average count "1", so the run finishes well inside the wait below.
                if (p.Name.EndsWith("Delay") || p.Name.EndsWith("Delay2")) p.SetValue(config, "10");
                else if (p.Name.EndsWith("AverageCount")) p.SetValue(config, "1");
            }
        }

        // Leaves only the Calibration leaves checked.
        private static void UncheckTests(MainHarness h) => h.Ui(() =>
        {
            // The nodes are listed before any is unchecked, so the walk is done before check
            // states change.
            foreach (TreeNode test in Nodes(h.Control<ModernTreeView>("treeView1").Nodes).Where(n => n.Text == "Test").ToList()) test.Checked = false;
        });

        /// <summary>
        /// Depth first: each node comes before its children.
        /// </summary>
        private static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes) =>
            nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes)));

        [Fact]
        public void CalibrationRunWritesTheCoefficientsTheBenchErrorsPredict()
        {
            // The settings object is shared by every test in the process, so results and
            // selections are cleared before the run and not inherited.
            AppSettings s = ConfigManager.Instance.Settings;
            foreach (string range in new[] { "2V", "2nA" }) Shorten(s.CalSettings[range]);
            Shorten(s.AuxSettings["1V"]);
            s.CalSettings["2V"].CC_High_Limit_2Porbe_LimitStep = "0.1";   // full scale of its 100mA range: the voltage runs into the limit
            s.CalResults.Clear();
            s.InitSelections.Clear();

            using (var h = new MainHarness())
            {
                h.ConnectAll();
                h.AddToTree("Source", "CV 2p", "2V");
                h.AddToTree("Measure", "CC", "2nA");
                h.AddToTree("Measure", "Aux Voltage", "1V");
                h.AddToTree("Limit", "CC High Limit", "2V");
                var tree = h.Control<ModernTreeView>("treeView1");
                UncheckTests(h);
                h.Ui(() =>
                {
                    h.Control<CheckBox>("WriteCalCheckBox").Checked = true;
                    h.Control<CheckBox>("EEPROMCheckBox").Checked = true;
                });

                h.Click("StartButton");
                // Up to 120 s for four items; the Shorten calls above keep it well under that.
                h.WaitFor(() => !h.Field<bool>("_calRunning"), 120, "the run to end");

                Dictionary<string, CalResult> r = s.CalResults;
                // Result keys are four '|'-joined fields. The third is VAux only for the aux item,
                // and the fourth is False only for the limit item.
                Near(Source(2), r["CV_Source_2P|2V||"].Ratio, r["CV_Source_2P|2V||"].Offset, "CV source 2V");
                Near(Measure(2e-9), r["CC_Measure|2nA||"].Ratio, r["CC_Measure|2nA||"].Offset, "CC measure 2nA");
                // The minus fit of the current measure is expected to equal the plus fit.
                Near(Measure(2e-9), r["CC_Measure|2nA||"].MinusRatio, r["CC_Measure|2nA||"].MinusOffset, "CC measure 2nA minus");
                Near(Measure(1), r["CV_Measure_2P|1V|VAux|"].Ratio, r["CV_Measure_2P|1V|VAux|"].Offset, "PD voltage 1V");
                Near(Source(2), r["CC_High_Limit_2P|2V||False"].Ratio, r["CC_High_Limit_2P|2V||False"].Offset, "CC high limit 2V");

                // The same fits must also reach the MOTiV, as "<coefficient word> <range index>"
                // entries. The 1 V aux range is index 3; the others are index 2.
                Held(h, "calcvamp2 2", Source(2));
                Held(h, "caliin 2", Measure(2e-9));
                Held(h, "calimin 2", Measure(2e-9));
                Held(h, "calipin 2", Measure(2e-9));
                Held(h, "calpdvin 3", Measure(1));
                Held(h, "calccllim 2", Source(2));

                // The relays of the last item are closed on the board (each move is read back by the program).
                Assert.Equal(Protocol.ChannelBitmap((SwitchFunc[])h.Call("BuildSwitchPlan", "Limit", "CC High Limit", "2V")), h.Board.Bitmap);
                // Every Calibration leaf, not only the last, ends Done.
                Assert.All(h.Ui(() => Nodes(tree.Nodes).Where(n => n.Text == "Calibration").Select(tree.GetNodeStatus).ToList()),
                    st => Assert.Equal(ModernTreeView.NodeRunStatus.Done, st));
                var grid = h.Control<DataGridView>("dataGridView2");
                // The grid shows the last item run, the CC high limit, with its ratio in F18
                // format.
                Assert.Equal(r["CC_High_Limit_2P|2V||False"].Ratio.ToString("F18"),
                    h.Ui(() => grid.Rows.Cast<DataGridViewRow>().First(row => (string)row.Cells[0].Value == "Ratio").Cells[1].Value as string));
            }
        }

        [Fact]
        public void Keithley2000VoltmeterIsReadThroughRead()
        {
            AppSettings s = ConfigManager.Instance.Settings;
            Shorten(s.CalSettings["2V"]);
            s.CalResults.Clear();

            using (var h = new MainHarness())
            {
                s.Device = "keithley 2000";
                h.ConnectAll();
                h.AddToTree("Source", "CV 2p", "2V");
                UncheckTests(h);

                h.Click("StartButton");
                h.WaitFor(() => !h.Field<bool>("_calRunning"), 60, "the run to end");

                CalResult r = s.CalResults["CV_Source_2P|2V||"];
                Near(Source(2), r.Ratio, r.Offset, "CV source 2V through the 2000");
            }
        }

        [Fact]
        public void OnACommaDecimalPcTheMetersAreSetAndReadWithADecimalPoint()
        {
            AppSettings s = ConfigManager.Instance.Settings;
            AuxConfig aux = s.AuxSettings["1V"];
            Shorten(aux);
            Shorten(s.CalSettings["2V"]);
            s.CalResults.Clear();

            // The culture and the two targets are kept so the finally block can restore them in
            // the shared settings, whatever the run does.
            CultureInfo was = CultureInfo.CurrentCulture;
            string target1 = aux.TargetDac1, target2 = aux.TargetDac2;
            using (var h = new MainHarness())
            {
                // The clicks below carry this thread's culture to the window, as a PC set to German does.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                aux.TargetDac1 = "0,5";   // as typed on that PC
                aux.TargetDac2 = "-0,5";
                try
                {
                    h.ConnectAll();
                    h.AddToTree("Source", "CV 2p", "2V");
                    h.AddToTree("Measure", "Aux Voltage", "1V");
                    UncheckTests(h);

                    h.Click("StartButton");
                    h.WaitFor(() => !h.Field<bool>("_calRunning"), 60, "the run to end");

                    Near(Source(2), s.CalResults["CV_Source_2P|2V||"].Ratio, s.CalResults["CV_Source_2P|2V||"].Offset, "CV source 2V (3458A) on de-DE");
                    Near(Measure(1), s.CalResults["CV_Measure_2P|1V|VAux|"].Ratio, s.CalResults["CV_Measure_2P|1V|VAux|"].Offset, "PD voltage 1V (2450) on de-DE");
                }
                finally
                {
                    CultureInfo.CurrentCulture = was;
                    aux.TargetDac1 = target1;
                    aux.TargetDac2 = target2;
                }
            }
        }

        [Fact]
        public void ASwitchErrorReplyMarksTheItemErrorAndItIsNotRun()
        {
            AppSettings s = ConfigManager.Instance.Settings;
            Shorten(s.CalSettings["2V"]);
            s.CalResults.Clear();

            using (var h = new MainHarness())
            {
                h.ConnectAll();
                // Set before the item is added, so the first relay move of the run already gets
                // the error.
                h.Board.Err = (byte)ErrCode.CommandErr;   // the board refuses every relay command
                h.AddToTree("Source", "CV 2p", "2V");
                var tree = h.Control<ModernTreeView>("treeView1");
                UncheckTests(h);

                h.Click("StartButton");
                h.WaitFor(() => !h.Field<bool>("_calRunning"), 60, "the run to end");

                Assert.Equal(ModernTreeView.NodeRunStatus.Error, h.Ui(() => tree.GetNodeStatus(Nodes(tree.Nodes).First(n => n.Text == "Calibration"))));
                // A refused switch leaves no result stored for the item.
                Assert.False(s.CalResults.ContainsKey("CV_Source_2P|2V||"));
            }
        }

        [Fact]
        public void TwoPointFitWithAZeroDenominatorIsAnError()
        {
            using (var h = new MainHarness())
            {
                // A source item divides by the DMM's span, a measure item by the MOTiV's.
                var flatDmm = new CalibrationItem { Category = CalCategory.CV_Source_2P, RangeName = "2V", TargetDac1 = "1", TargetDac2 = "-1", Dmm1 = 1, Dmm2 = 1, Ratio = 7, Offset = 8 };
                var flatSmu = new CalibrationItem { Category = CalCategory.CC_Measure, RangeName = "1mA", Dmm1 = 1, Dmm2 = 2, Smu1 = 0.5, Smu2 = 0.5, Ratio = 7, Offset = 8 };
                foreach (var item in new[] { flatDmm, flatSmu }) h.Call("ComputeAndStoreToItem", item);

                Assert.All(new[] { flatDmm, flatSmu }, item => Assert.Equal(("Error", 7.0, 8.0), (item.Status, item.Ratio, item.Offset)));
            }
        }
    }
}
