/*
 * Holds the main form's shared lookup tables (range labels, fixed-range definitions, resistor
 * values, resistor-indexed switch tables and range limits), exports stored results to a
 * three-sheet xlsx workbook, and gives the borderless form its own title bar and window behavior.
 * The export walks the five-level tree (root, group, category, range, leaf), looks up each Test or
 * Calibration leaf's stored data in settings, and writes rows through XlsxWriter before one final
 * Save. The window code shares _fakeMaximized and _restoreBounds: maximizing fills the screen's
 * working area while the form stays in Normal state, and ToggleMaximize, NormalizeIfRealMaximized
 * and the SC_MAXIMIZE path in WndProc all lead there. WndProc also sets maximize limits from the
 * monitor work area and returns resize hit codes for an 8-pixel border. OnResize puts back the
 * last normal size after a restore from minimized and schedules one full redraw after a burst of
 * resizes.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SMU_Auto_Cailbration.Switching;

namespace SMU_Auto_Cailbration
{
    public partial class Main : Form
    {
        /// <summary>
        /// Voltage labels run smallest first, in the same order as entries 1 to 4 of
        /// VoltageRangeLimits, each of which is the label times 1.02 (0.2V gives 0.204).
        /// </summary>
        public static string[] VoltageRange = new string[] { "0.2V", "2V", "20V", "200V" };
        /// <summary>
        /// Current labels run largest first, the reverse of CurrentRangeLimits, where 200pA's
        /// 2.04e-10 is entry 1 and 1A's 1.02 is the last entry.
        /// </summary>
        public static string[] CurrentRange = new string[] { "1A", "100mA", "10mA", "1mA", "100uA", "10uA", "1uA", "100nA", "20nA", "2nA", "200pA" };

        // ── PD/LD Photo Diode Sweep range presets ─────────────────────────────
        public static string[] PDRange_Voltage = new string[] { "10mV", "100mV", "1V" };
        /// <summary>
        /// Both photo diode preset lists above and here are ordered smallest first.
        /// </summary>
        public static string[] PDRange_Current = new string[] { "100uA", "1mA", "10mA" };

        /// <summary>
        /// A "fixed hardware range" test case: no SMU range dropdown is created for it. While that node is
        /// selected, TestRangeCombo8 is hidden and the DMM panel's range combo is driven to FixedRange
        /// instead, so CurrentTestConfigs.Range still ends up with a valid value to write into the OTP.
        /// TargetIsVoltage picks which of CURRENT_/VOLTAGE_RANGE_TABLE the chosen Display is looked up in.
        /// </summary>
        public class FixedRangeDef
        {
            public string Key;            // cfg.SettingValues key / Range_Code key, e.g. "CvCurrent2P"
            public string Display;        // shown in the DMM panel's range combo
            public bool TargetIsVoltage;  // true = VOLTAGE_RANGE_TABLE, false = CURRENT_RANGE_TABLE
            public string DefaultValue;   // used until the user picks one and runs the test
        }

        /// <summary>
        /// Eight entries, four with TargetIsVoltage true and four false. Every DefaultValue is a
        /// label from the matching array (200V from VoltageRange, 100mA or 1mA from CurrentRange),
        /// and every Key is distinct.
        /// </summary>
        public static readonly FixedRangeDef[] FixedRangeDefs = new FixedRangeDef[]
        {
            new FixedRangeDef() { Key = "CvCurrent2P",        Display = "CV Currnet Range 2Probe",    TargetIsVoltage = false, DefaultValue = "100mA" },
            new FixedRangeDef() { Key = "CvCurrent4P",        Display = "CV Currnet Range 4Probe",    TargetIsVoltage = false, DefaultValue = "1mA"   },
            new FixedRangeDef() { Key = "CcVoltage2P",        Display = "CC Voltage Range 2Probe",    TargetIsVoltage = true,  DefaultValue = "200V"  },
            new FixedRangeDef() { Key = "CcVoltage4P",        Display = "CC Voltage Range 4Probe",    TargetIsVoltage = true,  DefaultValue = "200V"  },
            new FixedRangeDef() { Key = "CcHighLimitCurrent", Display = "CC High Limit Current Range", TargetIsVoltage = false, DefaultValue = "100mA" },
            new FixedRangeDef() { Key = "CcLowLimitCurrent",  Display = "CC Low Limit Current Range",  TargetIsVoltage = false, DefaultValue = "100mA" },
            new FixedRangeDef() { Key = "CvHighLimitVoltage", Display = "CV High Limit Voltage Range", TargetIsVoltage = true,  DefaultValue = "200V"  },
            new FixedRangeDef() { Key = "CvLowLimitVoltage",  Display = "CV Low Limit Voltage Range",  TargetIsVoltage = true,  DefaultValue = "200V"  },
        };

        /// <summary>
        /// Same texts as Combo1Items without its leading "ALL".
        /// </summary>
        public static readonly string[] ResistorGroups = new string[] { "Source", "Measure", "Limit" };
        /// <summary>
        /// Position i (0-based) is resistor number i+1, as the trailing comments show. ResistorOhms
        /// uses the same numbers with an extra 0 slot in front, while the switch tables are
        /// 0-based, so resistor n sits at index n-1 there.
        /// </summary>
        public static readonly string[] ResistorNames = new string[]
        {
            "200mΩ",   // 1
            "2Ω",      // 2
            "20Ω",     // 3
            "200Ω",    // 4
            "2KΩ",     // 5
            "20KΩ",    // 6
            "200KΩ",   // 7
            "2MΩ",     // 8
            "20MΩ",    // 9
            "200MΩ",   // 10
            "1GΩ",     // 11
            "2GΩ",     // 12
            "10GΩ",    // 13
            "100GΩ",   // 14
            "1TΩ",     // 15
        };

        /// <summary>
        /// Static and writable, so one model value is shared by the whole process; it starts as
        /// M525.
        /// </summary>
        public static MotivModel CurrentModel = MotivModel.M525;
        public static readonly string[] NplcValues = new string[] { "0.1", "1", "10", "100" };

        // ── MOTiV Sensor badge colors ─────────────────────────────────────────
        private static readonly Color StatusConnectedColor = Color.FromArgb(0x43, 0xA0, 0x47); // green
        /// <summary>
        /// The connected green has the same RGB as BtnConnectedColor below.
        /// </summary>
        private static readonly Color StatusFailedColor = Color.FromArgb(0xE5, 0x39, 0x35); // red
        private static readonly Color StatusNeutralColor = Color.FromArgb(0xB4, 0xB4, 0xB4); // gray (waiting/not found)
        private static readonly Color SensorBlinkColor = Color.FromArgb(0x81, 0xE6, 0x84); // blink bright green
        // ── DMM Remote / Front-Rear badge colors ──────────────────────────────
        private static readonly Color BtnConnectedColor = Color.FromArgb(0x43, 0xA0, 0x47); // green
        private static readonly Color BtnDisconnectedColor = Color.LightGray;
        // ── Combo1 / Combo2 ───────────────────────────────────────────────────
        private static readonly string[] Combo1Items = new string[] { "ALL", "Source", "Measure", "Limit" };
        private static readonly string[] Combo2CommonItems = new string[] { "CV 2p", "CV 4p", "CC" };
        private static readonly string[] Combo2LimitItems = new string[]
        {
            "CC High Limit", "CC Low Limit", "CV High Limit", "CV Low Limit"
        };
        private static readonly string[] Combo2MeasureExtraItems = new string[] { "V Aux", "C Aux" };
        /// <summary>
        /// These are the same texts as the leaf labels that BuildTestSheet and BuildCalValueSheet
        /// compare against exactly; a leaf whose Text differs is skipped by both.
        /// </summary>
        private static readonly string[] LeafTypes = new string[] { "Calibration", "Test" };
        private static readonly Color RunStageColor = Color.FromArgb(0xFF, 0xDF, 0x80);

        // ── Switching tables (index 0..14 ↔ resistor 1..15) ───────────────────
        private static readonly SwitchFunc[] FhCcR = new SwitchFunc[]
        {
            SwitchFunc.FH_CC_R1, SwitchFunc.FH_CC_R2, SwitchFunc.FH_CC_R3, SwitchFunc.FH_CC_R4, SwitchFunc.FH_CC_R5,
            SwitchFunc.FH_CC_R6, SwitchFunc.FH_CC_R7, SwitchFunc.FH_CC_R8, SwitchFunc.FH_CC_R9, SwitchFunc.FH_CC_R10,
            SwitchFunc.FH_CC_R11, SwitchFunc.FH_CC_R12, SwitchFunc.FH_CC_R13, SwitchFunc.FH_CC_R14, SwitchFunc.FH_CC_R15
        };
        /// <summary>
        /// Like FhCcR, each table holds 15 entries in resistor order, so resistor 7 is at index 6;
        /// inserting or dropping an entry shifts every later resistor onto the wrong switch.
        /// </summary>
        private static readonly SwitchFunc[] RLed = new SwitchFunc[]
        {
            SwitchFunc.R1_LED, SwitchFunc.R2_LED, SwitchFunc.R3_LED, SwitchFunc.R4_LED, SwitchFunc.R5_LED,
            SwitchFunc.R6_LED, SwitchFunc.R7_LED, SwitchFunc.R8_LED, SwitchFunc.R9_LED, SwitchFunc.R10_LED,
            SwitchFunc.R11_LED, SwitchFunc.R12_LED, SwitchFunc.R13_LED, SwitchFunc.R14_LED, SwitchFunc.R15_LED
        };
        private static readonly SwitchFunc[] FhShR = new SwitchFunc[]
        {
            SwitchFunc.FH_SH_R1, SwitchFunc.FH_SH_R2, SwitchFunc.FH_SH_R3, SwitchFunc.FH_SH_R4, SwitchFunc.FH_SH_R5,
            SwitchFunc.FH_SH_R6, SwitchFunc.FH_SH_R7, SwitchFunc.FH_SH_R8, SwitchFunc.FH_SH_R9, SwitchFunc.FH_SH_R10,
            SwitchFunc.FH_SH_R11, SwitchFunc.FH_SH_R12, SwitchFunc.FH_SH_R13, SwitchFunc.FH_SH_R14, SwitchFunc.FH_SH_R15
        };
        private static readonly SwitchFunc[] FhSlR = new SwitchFunc[]
        {
            SwitchFunc.FH_SL_R1, SwitchFunc.FH_SL_R2, SwitchFunc.FH_SL_R3, SwitchFunc.FH_SL_R4, SwitchFunc.FH_SL_R5,
            SwitchFunc.FH_SL_R6, SwitchFunc.FH_SL_R7, SwitchFunc.FH_SL_R8, SwitchFunc.FH_SL_R9, SwitchFunc.FH_SL_R10,
            SwitchFunc.FH_SL_R11, SwitchFunc.FH_SL_R12, SwitchFunc.FH_SL_R13, SwitchFunc.FH_SL_R14, SwitchFunc.FH_SL_R15
        };
        private static readonly int[] SwitchExtraCycleResistors = new int[] { 2 };

        // ── DMM filter choices ────────────────────────────────────────────────
        private static readonly string[] DmmAverageFilterChoices = new string[]
        {
            "None", "Moving 3", "Moving 5", "Moving 10", "Repeat 3", "Repeat 5", "Repeat 10"
        };
        private static readonly string[] DmmMedianFilterChoices = new string[] { "None", "Rank 1", "Rank 2", "Rank 3" };

        private static readonly bool DiagnoseCcSourcePath = false;
        private static readonly Color NodeRunningColor = Color.Gold;

        // ── Range limits (index 0 = no limit) ─────────────────────────────────
        private static readonly double[] VoltageRangeLimits = new double[] { double.MaxValue, 0.204, 2.04, 20.4, 204.0 };
        /// <summary>
        /// Entry 0 in both limit arrays means no limit. Every other entry is a range times 1.02:
        /// voltage 0.204 through 204.0 ascending, and current from 2.04e-10 (200 pA) up to 1.02 (1
        /// A), also ascending.
        /// </summary>
        private static readonly double[] CurrentRangeLimits = new double[]
        {
            double.MaxValue, 2.04e-10, 2.04e-9, 2.04e-8, 1.02e-7, 1.02e-6, 1.02e-5, 1.02e-4, 1.02e-3, 1.02e-2, 0.102, 1.02
        };
        // Resistor values in ohms (index 1..15 matches ResistorNames)
        private static readonly double[] ResistorOhms = new double[]
        {
            0, 0.2, 2, 20, 200, 2e3, 2e4, 2e5, 2e6, 2e7, 2e8, 1e9, 2e9, 1e10, 1e11, 1e12
        };
        private static readonly bool CoverDac2Dac3OnSourceMeasure = false;
        internal static readonly int[] ExtraPlusMinusLevels = new int[] { 2, 3 };

        [StructLayout(LayoutKind.Sequential)]
        private struct MINMAXINFO  // WM_GETMINMAXINFO payload — working-area size/pos limits
        {
            /// <summary>
            /// The marshaller uses declaration order, so these five POINTs must keep the native
            /// order; WndProc reads and rewrites this block in place through LParam.
            /// </summary>
            public POINT ptReserved, ptMaxSize, ptMaxPosition, ptMinTrackSize, ptMaxTrackSize;
        }
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT   // two-field POINT used by MINMAXINFO
        {
            public int x, y;
        }


        [StructLayout(LayoutKind.Sequential)]
        private struct RECT    // Win32 RECT: edges, not a size
        {
            public int Left, Top, Right, Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO
        {
            /// <summary>
            /// Must hold the marshalled size of the struct before GetMonitorInfo is called, as
            /// WndProc does.
            /// </summary>
            public int cbSize;
            public RECT rcMonitor;   // entire monitor
            public RECT rcWork;      // work area, i.e. excluding taskbar
            public uint dwFlags;
        }

        // ── Save Report ───────────────────────────────────────────────────────
        private void SaveReportButton_Click(object sender, EventArgs e)
        {
            // The dialog is disposed when the using block ends, on cancel as well as after an
            // export error.
            using (var dlg = new SaveFileDialog())
            {
                dlg.Filter = "Excel 통합 문서 (*.xlsx)|*.xlsx";
                // The {0:yyyyMMdd_HHmmss} format gives a date-and-time stamp in local time, so
                // repeated saves get different default names.
                dlg.FileName = string.Format("CalReport_{0:yyyyMMdd_HHmmss}.xlsx", DateTime.Now);
                // Cancelling returns before anything is built or written.
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                // Any exception from building or saving the workbook is shown in an error box and
                // does not leave the click handler.
                try
                {
                    ExportResultReport(dlg.FileName);
                    MessageBox.Show(this, "결과지를 저장했습니다.\n" + dlg.FileName,
                        "결과지 저장", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "결과지 저장 실패:\n" + ex.Message,
                        "결과지 저장", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Test 결과지(TEST BOX 'Report'와 동일한 헤더/구성)와 교정값(CALIBRATION BOX 'Paste CAL Value'
        /// 행 형식 그대로)을 엑셀 파일로 내보낸다. Test 결과는 설정값 / MOTiV 리딩값 / 오차(%) 컬럼을 포함하고,
        /// 교정값은 Min/Plus 확장이 켜진 항목이면 CALIBRATION BOX와 동일하게 기본 교정값 행 뒤에
        /// "(Minus)"/"(Plus)"가 붙은 행을 한 번 더 기록한다.
        /// </summary>
        public void ExportResultReport(string path)
        {
            // Save runs only after all three builders return, so an exception in any builder skips
            // writing the file.
            var xw = new XlsxWriter();

            // Sheets are added in this order: test results, calibration values, then device
            // information.
            BuildTestSheet(xw.AddSheet("Test 결과"));
            BuildCalValueSheet(xw.AddSheet("교정값"));
            BuildDeviceInfoSheet(xw.AddSheet("장비 정보"));

            xw.Save(path);
        }

        private void BuildTestSheet(XlsxWriter.Sheet s)
        {
            // Ten widths, one for each column of the header row written below.
            s.SetColumnWidths(new double[] { 20, 9, 6, 14, 15, 18, 15, 15, 12, 8 });

            // These are read once; SafeText turns a null control or null text into an empty string
            // and trims whitespace.
            string model = SafeText(ModelNameTextBox);
            string serial = SafeText(SerialNumberTextBox);
            string temp = SafeText(TemperatureTextBox);
            string hum = SafeText(HumidityTextBox);

            // TEST BOX 'Report' 미리보기 헤더와 동일한 구조
            s.AddBoldRow("시험 성적서 (Test Report)");
            s.AddBoldRow("성적서 번호", "");
            s.AddBoldRow("발행일", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            s.AddBoldRow("승인자", "");
            s.AddBoldRow("기기 모델", model);
            s.AddBoldRow("시리얼 번호", serial);
            s.AddBoldRow("환경조건", "온도 " + temp + " ℃ / 습도 " + hum + " %RH");
            s.AddBoldRow("기준기", "전압 " + settings.Device + ", 전류 " + settings.DeviceCurrnet +
                ", AUX " + settings.DeviceAux);
            s.AddBlankRow();
            // The column order here must match the AddDataRow arguments in the loop: label, range,
            // unit, set value, reference, reading, error, allowed, error percent, verdict.
            s.AddHeaderRow("항목", "Range", "단위", "설정값", "기준기", "MOTiV 리딩값", "오차(error)", "허용치", "오차(%)", "판정");
            // Called right after the header, so the current RowCount places the frozen pane just
            // below it.
            s.SetFreeze(s.RowCount, 0);

            // Counts exported Test nodes, not rows; each one adds a row per point plus one summary
            // row.
            int rows = 0;
            foreach (TreeNode rootNode in treeView1.Nodes)
                foreach (TreeNode groupNode in rootNode.Nodes)
                    foreach (TreeNode category in groupNode.Nodes)
                        foreach (TreeNode rangeNode in category.Nodes)
                            foreach (TreeNode testNode in rangeNode.Nodes)
                            {
                                // Only 'Test' leaves under the root, group, category and range nodes
                                // are exported. The tree depth must stay at five levels for this
                                // walk to find them.
                                if (testNode.Text != "Test") continue;
                                // The stored config is found through TestKey built from the group,
                                // category key and range text, so a node whose texts differ from
                                // those used when the results were stored finds nothing and is
                                // skipped.
                                string cat = CategoryKey(category);
                                string group = groupNode.Text;
                                string range = rangeNode.Text;

                                TestConfig cfg;
                                // A missing TestSettings map, a missing or null config, or a null
                                // or empty Results list all skip the node without writing a row.
                                if (settings.TestSettings == null ||
                                    !settings.TestSettings.TryGetValue(TestKey(group, cat, range), out cfg) ||
                                    cfg == null || cfg.Results == null || cfg.Results.Count == 0)
                                    continue;   // 측정되지 않은 Test는 내보내지 않는다

                                CalibrationItem item = GetItemForNode(group, cat, range);
                                // When no item matches, the unit falls back to A.
                                string unit = item != null && item.UsesVoltageRange ? "V" : "A";
                                string itemLabel = group + " " + CategoryDisplay(cat, group);

                                var results = cfg.Results;
                                for (int i = 0; i < results.Count; i++)
                                {
                                    TestPointResult pr = results[i];
                                    // Points and Results are paired by index; a result past the
                                    // end of Points gets an empty set value, which Num turns into
                                    // an empty cell.
                                    string setV = cfg.Points != null && i < cfg.Points.Count
                                        ? cfg.Points[i] : "";
                                    // Numeric text goes in as a double so the sheet can calculate
                                    // with it; any other text is kept as written.
                                    s.AddDataRow(
                                        itemLabel, range, unit,
                                        Num(setV), Num(pr.Reference), Num(pr.Motiv),
                                        Num(pr.Error), Num(pr.Allowed),
                                        NumRound(ErrPctText(pr, item), 3),   // 오차(%)는 반올림 3자리로 출력
                                        pr.Pass ? "Pass" : "Fail");
                                }

                                // 항목(Test) 종합판정 — 포인트별 행이 아닌 종합 합불.
                                s.AddDataRow(itemLabel, range, unit, "", "", "", "", "", "종합",
                                    string.IsNullOrEmpty(cfg.OverallResult) ? "" : cfg.OverallResult);
                                // Incremented once per exported Test, after its summary row.
                                rows++;
                            }

            // With no exported Test, the sheet still gets one explanatory row after the header.
            if (rows == 0)
                s.AddRow("(측정된 Test 결과가 없습니다. Run 실행 후 다시 저장하세요.)");
        }

        private void BuildCalValueSheet(XlsxWriter.Sheet s)
        {
            // Ten widths for the ten header columns below.
            s.SetColumnWidths(new double[] { 20, 9, 6, 16, 16, 16, 16, 22, 18, 10 });
            s.AddHeaderRow("항목", "Range", "단위",
                "기준기 (X1)", "기준기 (X2)", "MOTiV (X1)", "MOTiV (X2)",
                "Ratio", "Offset", "상태");
            s.SetFreeze(s.RowCount, 0);

            int rows = 0;
            foreach (TreeNode rootNode in treeView1.Nodes)
                foreach (TreeNode groupNode in rootNode.Nodes)
                    foreach (TreeNode category in groupNode.Nodes)
                        foreach (TreeNode rangeNode in category.Nodes)
                            foreach (TreeNode leaf in rangeNode.Nodes)
                            {
                                // Only Calibration leaves are read here; Test leaves at the same
                                // depth are skipped.
                                if (leaf.Text != "Calibration") continue;
                                string cat = CategoryKey(category);
                                string group = groupNode.Text;
                                string range = rangeNode.Text;

                                CalibrationItem item = GetItemForNode(group, cat, range);
                                // A node adds rows only when its item exists and
                                // settings.CalResults holds that item's ResultKey.
                                if (item == null) continue;
                                if (settings.CalResults == null ||
                                    !settings.CalResults.ContainsKey(ResultKey(item))) continue;
                                string unit = item.UsesVoltageRange ? "V" : "A";
                                string itemLabel = group + " " + CategoryDisplay(cat, group);

                                // CALIBRATION BOX 'Paste CAL Value'와 동일하게 기본 항목을 먼저,
                                // Min/Plus 확장(옵션)이 켜진 경우엔 그 뒤에 '(Minus)'/'(Plus)'를 붙여 한 번 더 기록한다.
                                s.AddDataRow(itemLabel, range, unit,
                                    item.Dmm1, item.Dmm2, item.Smu1, item.Smu2,
                                    Math.Round(item.Ratio, 8), item.Offset, item.Status);
                                // Unlike BuildTestSheet, rows here counts every data row written.
                                rows++;

                                // Row order for an extended item: the base row, then Minus and
                                // Plus, then Minus n and Plus n for each entry in ExtraLevels
                                // order, all showing the item's Status. ExtraLevels is read only
                                // inside this branch.
                                if (item.UsesPlusMinusExtension)
                                {
                                    // Ratios are rounded to 8 decimals, so 1.000012345678 becomes
                                    // 1.00001235, while offsets are written unrounded.
                                    s.AddDataRow(itemLabel + " (Minus)", range, unit,
                                        item.MinusDmm1, item.MinusDmm2, item.MinusSmu1, item.MinusSmu2,
                                        Math.Round(item.MinusRatio, 8), item.MinusOffset, item.Status);
                                    s.AddDataRow(itemLabel + " (Plus)", range, unit,
                                        item.PlusDmm1, item.PlusDmm2, item.PlusSmu1, item.PlusSmu2,
                                        Math.Round(item.PlusRatio, 8), item.PlusOffset, item.Status);
                                    rows += 2;
                                    // Each extra level adds two rows labelled with its Level
                                    // number, for example " (Minus2)" and " (Plus2)".
                                    foreach (var lv in item.ExtraLevels)
                                    {
                                        s.AddDataRow(itemLabel + string.Format(" (Minus{0})", lv.Level), range, unit,
                                            lv.MinusDmm1, lv.MinusDmm2, lv.MinusSmu1, lv.MinusSmu2,
                                            Math.Round(lv.MinusRatio, 8), lv.MinusOffset, item.Status);
                                        s.AddDataRow(itemLabel + string.Format(" (Plus{0})", lv.Level), range, unit,
                                            lv.PlusDmm1, lv.PlusDmm2, lv.PlusSmu1, lv.PlusSmu2,
                                            Math.Round(lv.PlusRatio, 8), lv.PlusOffset, item.Status);
                                        rows += 2;
                                    }
                                }
                            }

            // With no calibration rows, one explanatory row follows the header.
            if (rows == 0)
                s.AddRow("(측정된 교정값이 없습니다. Run 실행 후 다시 저장하세요.)");
        }

        private void BuildDeviceInfoSheet(XlsxWriter.Sheet s)
        {
            // Five widths, matching the five columns of the reference-device table below.
            s.SetColumnWidths(new double[] { 16, 22, 14, 14, 12 });

            // Report number, issuer and customer are written with empty values, as are the
            // certificate and validity columns of the device rows.
            s.AddBoldRow("성적서 번호", "");
            s.AddBoldRow("발행일", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            s.AddBoldRow("교정기관", "");
            s.AddBoldRow("고객명", "");
            s.AddBlankRow();
            s.AddBoldRow("대상기기 모델", SafeText(ModelNameTextBox));
            s.AddBoldRow("시리얼 번호", SafeText(SerialNumberTextBox));
            s.AddBlankRow();
            s.AddBoldRow("환경 온도(℃)", SafeText(TemperatureTextBox));
            s.AddBoldRow("환경 습도(%RH)", SafeText(HumidityTextBox));
            s.AddBlankRow();
            s.AddHeaderRow("기준기(표준기)", "장비", "GPIB 주소", "성적서번호", "유효기간");
            // One row per reference device, pairing each device name from settings with its GPIB
            // address.
            s.AddDataRow("전압/고전류", settings.Device, settings.GpibAddress_Voltage, "", "");
            s.AddDataRow("저전류", settings.DeviceCurrnet, settings.GpibAddress_Current, "", "");
            s.AddDataRow("AUX", settings.DeviceAux, settings.GpibAddress_Aux, "", "");
            s.AddBlankRow();
            s.AddBoldRow("작업자", "");
            s.AddBoldRow("승인자", "");
        }

        private static string SafeText(Control ctrl)
        {
            // A null control or null Text gives an empty string; anything else comes back with
            // surrounding whitespace trimmed.
            return ctrl != null && ctrl.Text != null ? ctrl.Text.Trim() : "";
        }

        /// <summary>
        /// 오차(%) 값 — 분석 결과에서 계산해둔 ErrorPercent를 우선 사용하되, 점 측정에서는 비어 있을 수
        /// 있으므로 |읽힌값-기준값| / |허용치| × 100 으로 보완한다. 계산할 수 없으면 빈 문자열.
        /// </summary>
        private static string ErrPctText(TestPointResult pr, CalibrationItem item)
        {
            // A stored ErrorPercent is returned as it is; NumRound rounds it to 3 places later.
            if (!string.IsNullOrEmpty(pr.ErrorPercent)) return pr.ErrorPercent;
            double reference, meas, allowed;
            // All three strings are parsed with the current culture, and any parse failure or an
            // Allowed of zero gives an empty string. Example: Reference 1.000, reading 1.002 and
            // Allowed 0.004 give 0.002 / 0.004 × 100 = 50.000.
            if (double.TryParse(pr.Reference, out reference) &&
                double.TryParse(pr.Motiv, out meas) &&
                double.TryParse(pr.Allowed, out allowed) && allowed != 0)
                return (Math.Abs(meas - reference) / Math.Abs(allowed) * 100.0).ToString("F3");
            return "";
        }

        /// <summary>
        /// 숫자 문자열이면 Double로 바꿔 반환한다 — 엑셀 계산/정렬이 되도록. 숫자가 아니거나 비어 있으면
        /// 원본 문자열을 그대로 둔다.
        /// </summary>
        private static object Num(string s)
        {
            // Null or empty input gives an empty string, so blank cells stay blank instead of
            // becoming 0.
            if (string.IsNullOrEmpty(s)) return "";
            double d;
            // The invariant culture is tried first, so "1.5" reads as 1.5 even where the current
            // culture uses a comma decimal. NumberStyles.Any also accepts signs and exponents, so
            // "1e-3" becomes 0.001.
            if (double.TryParse(s, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d))
                return d;
            // The current culture is the fallback for text written with local separators.
            if (double.TryParse(s, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out d))
                return d;
            return s;
        }

        /// <summary>Num()과 같되, 숫자면 지정한 자릿수에서 반올림한 Double로 반환한다(오차(%) 3자리 표시용).</summary>
        private static object NumRound(string s, int digits)
        {
            // Example: "12.34567" with digits 3 gives 12.346; text that isn't a number, or empty
            // text, passes through unchanged.
            object o = Num(s);
            if (o is double)
                return Math.Round((double)o, digits);
            return o;
        }

        // ── Custom title bar: drag + snap + edge-resize + min/max/close buttons ─
        //    (FormBorderStyle.None — the OS caption bar is gone; this replaces it.)
        private void InitTitleBar()
        {
            // The buttons must exist before layout and glyph updates do anything, because those
            // methods return early while the buttons are null.
            SetupTitleBarButtons();

            // The filter is added at application level, so it sees this thread's messages before
            // they reach any control.
            Application.AddMessageFilter(new EdgeResizeFilter(this));
        }

        private void SetupTitleBarButtons()
        {
            // Segoe MDL2 Assets native caption glyphs (same codepoints the OS caption buttons use)
            _titleMin = MakeTitleButton("\uE921", Color.FromArgb(70, 92, 114));
            _titleMax = MakeTitleButton("\uE922", Color.FromArgb(70, 92, 114));
            _titleClose = MakeTitleButton("\uE8BB", Color.FromArgb(200, 50, 50));

            // Minimize uses the real window state, while the middle button goes through
            // ToggleMaximize's work-area fill.
            _titleMin.Click += (s, e) => WindowState = FormWindowState.Minimized;
            _titleMax.Click += (s, e) => ToggleMaximize();
            _titleClose.Click += (s, e) => Close();

            TitleBar.Controls.Add(_titleMin);
            TitleBar.Controls.Add(_titleMax);
            TitleBar.Controls.Add(_titleClose);
            // The buttons are placed again whenever the bar changes size, so they stay at its
            // right edge.
            TitleBar.SizeChanged += (s, e) => LayoutTitleButtons();
            // Collapse a real maximize back into the work-area fill and keep the max/restore glyph in sync
            this.SizeChanged += (s, e) => { NormalizeIfRealMaximized(); UpdateMaxGlyph(); };
            // Drag / double-click maximize — on the bar background and on the title label (which covers most of the bar area)
            TitleBar.MouseDown += new MouseEventHandler(TitleBar_MouseDown);
            // titleLabel may be null; the null check lets the bar work without it.
            if (titleLabel != null) titleLabel.MouseDown += new MouseEventHandler(TitleBar_MouseDown);

            LayoutTitleButtons();
            UpdateMaxGlyph();
        }

        private Button MakeTitleButton(string glyph, Color hoverColor)
        {
            // BackColor is copied from TitleBar when the button is created, so a later change to
            // the bar's color is not picked up.
            Button b = new Button
            {
                Text = glyph,
                Font = new Font("Segoe MDL2 Assets", 7.5f),
                FlatStyle = FlatStyle.Flat,
                ForeColor = Color.White,
                BackColor = TitleBar.BackColor,
                Size = new Size(28, 22),
                TabStop = false,
                UseVisualStyleBackColor = false,
            };
            // With no border and one color for hover and press, the button looks like plain bar
            // until the pointer is over it.
            b.FlatAppearance.BorderSize = 0;
            b.FlatAppearance.MouseOverBackColor = hoverColor;
            b.FlatAppearance.MouseDownBackColor = hoverColor;
            return b;
        }

        private void LayoutTitleButtons()
        {
            // Returns until SetupTitleBarButtons has run; _titleClose is created last, so once it
            // is non-null all three buttons exist.
            if (_titleClose == null) return;
            int w = 28;
            int h = 22;
            // Example: a 30-pixel bar gives top = (30 - 22) / 2 = 4, and a bar shorter than 22
            // pixels is clamped to 0.
            int top = (TitleBar.ClientSize.Height - h) / 2;   // vertically centred in the bar
            if (top < 0) top = 0;
            // For a 1000-pixel bar the close, max and min buttons start at x = 972, 944 and 916,
            // right to left.
            int barW = TitleBar.ClientSize.Width;
            _titleClose.SetBounds(barW - w, top, w, h);
            _titleMax.SetBounds(barW - w * 2, top, w, h);
            _titleMin.SetBounds(barW - w * 3, top, w, h);
        }

        private void ToggleMaximize()
        {
            // _fakeMaximized, not WindowState, records whether the form is maximized; the form
            // stays in Normal state while it fills the work area.
            if (_fakeMaximized)
            {
                _fakeMaximized = false;
                // If WindowState is Maximized, restoring size overrides it, so drop to Normal first
                if (WindowState != FormWindowState.Normal) WindowState = FormWindowState.Normal;
                // Puts back the bounds saved on entering the fill, or those
                // NormalizeIfRealMaximized took from RestoreBounds.
                this.Bounds = _restoreBounds;
            }
            else
            {
                // Leaving Maximized state drops the maximized form into a corner — go to Normal first
                if (WindowState != FormWindowState.Normal) WindowState = FormWindowState.Normal;
                _restoreBounds = this.Bounds;
                // Fills the working area of the screen holding the form, which leaves the taskbar
                // uncovered.
                this.Bounds = System.Windows.Forms.Screen.FromControl(this).WorkingArea;
                _fakeMaximized = true;
            }
            UpdateMaxGlyph();
        }

        // If the window somehow entered actual maximized state (Windows Snap, etc.),
        // immediately collapse it back into the fake-maximized (work area fill) state.
        private void NormalizeIfRealMaximized()
        {
            // Setting WindowState and Bounds below raises SizeChanged, which calls this method
            // again; the flag stops that re-entry.
            if (_normalizingMax) return;
            if (WindowState != FormWindowState.Maximized) return;
            _normalizingMax = true;
            try
            {
                // RestoreBounds is read while the form is still maximized and kept only if its
                // width and height are positive; otherwise the earlier _restoreBounds stays.
                System.Drawing.Rectangle rb = this.RestoreBounds;
                WindowState = FormWindowState.Normal;
                if (rb.Width > 0 && rb.Height > 0) _restoreBounds = rb;
                this.Bounds = Screen.FromControl(this).WorkingArea;
                _fakeMaximized = true;
            }
            finally
            {
                _normalizingMax = false;
            }
        }

        private void UpdateMaxGlyph()
        {
            if (_titleMax == null) return;
            _titleMax.Text = _fakeMaximized ? "\uE923" : "\uE922";   // MDL2: Restore ↔ Maximize
        }
        // Drag moves the form; double-click toggles maximize/restore.
        private void TitleBar_MouseDown(object sender, MouseEventArgs e)
        {
            // Only the left button drags or toggles.
            if (e.Button != MouseButtons.Left) return;
            if (e.Clicks == 2)
            {
                ToggleMaximize();
            }
            else
            {
                // Releasing capture and sending a caption-area button-down makes the system run
                // its own move loop, so dragging moves the form as a normal caption would.
                ReleaseCapture();
                SendMessage(this.Handle, 0xA1 /*WM_NCLBUTTONDOWN*/, 2 /*HTCAPTION*/, 0);
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x02000000;   // WS_EX_COMPOSITED — double-buffer all child controls together
                return cp;
            }
        }

        protected override void WndProc(ref Message m)
        {
            const int WM_SYSCOMMAND = 0x0112, WM_GETMINMAXINFO = 0x0024, SC_MAXIMIZE = 0xF030,
                      WM_NCHITTEST = 0x0084,   // edge / corner resize — FormBorderStyle.None has no automatic resize borders
                      WM_NCCALCSIZE = 0x0083, WM_MOUSEACTIVATE = 0x0021;

            // The low four bits of a system command carry extra data and are masked off. This
            // branch never passes the message to base, so the system never applies a real
            // maximize, and a request while already filled does nothing.
            if (m.Msg == WM_SYSCOMMAND && ((int)m.WParam & 0xFFF0) == SC_MAXIMIZE)
            {
                // System maximize request → fake maximize (work area fill)
                if (WindowState == FormWindowState.Normal && !_fakeMaximized)
                    ToggleMaximize();
            }
            else if (m.Msg == WM_GETMINMAXINFO)
            {
                // Limits come from the nearest monitor's work area. Example: a 1920×1080 monitor
                // at x = 1920 with a 40-pixel bottom taskbar has rcWork 1920,0,3840,1040, giving
                // max position 0,0 relative to the monitor and max size 1920×1040.
                IntPtr hMon = MonitorFromWindow(this.Handle, 2u /*MONITOR_DEFAULTTONEAREST*/);
                if (hMon != IntPtr.Zero)
                {
                    MONITORINFO mi = new MONITORINFO();
                    mi.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(MONITORINFO));
                    if (GetMonitorInfo(hMon, ref mi))
                    {
                        MINMAXINFO mmi = (MINMAXINFO)System.Runtime.InteropServices.Marshal.PtrToStructure(m.LParam, typeof(MINMAXINFO));
                        mmi.ptMaxPosition.x = mi.rcWork.Left - mi.rcMonitor.Left;
                        mmi.ptMaxPosition.y = mi.rcWork.Top - mi.rcMonitor.Top;
                        mmi.ptMaxSize.x = mi.rcWork.Right - mi.rcWork.Left;
                        mmi.ptMaxSize.y = mi.rcWork.Bottom - mi.rcWork.Top;
                        // The minimum tracking size never drops below the form's MinimumSize.
                        mmi.ptMinTrackSize.x = Math.Max(mmi.ptMinTrackSize.x, this.MinimumSize.Width);
                        mmi.ptMinTrackSize.y = Math.Max(mmi.ptMinTrackSize.y, this.MinimumSize.Height);
                        System.Runtime.InteropServices.Marshal.StructureToPtr(mmi, m.LParam, true);
                    }
                }
                // Zero marks the message handled; base is not called for it.
                m.Result = IntPtr.Zero;
            }
            else if (m.Msg == WM_NCCALCSIZE && m.WParam != IntPtr.Zero)
            {
                // No nonclient area — the whole window is client area.
                m.Result = IntPtr.Zero;
            }
            else
            {
                // Edge resizing applies only in the normal, unfilled state; otherwise hit testing
                // goes to base.
                if (m.Msg == WM_NCHITTEST && this.WindowState == FormWindowState.Normal && !_fakeMaximized)
                {
                    // LParam packs screen x in its low 16 bits and y in its high 16 bits, each
                    // signed; the short casts keep negative coordinates on monitors left of or
                    // above the primary one.
                    int lx = (short)(long)m.LParam;
                    int ly = (short)((long)m.LParam >> 16);
                    Point c = this.PointToClient(new Point(lx, ly));
                    // Example: in an 800×600 client the point 795,3 is both right and top, giving
                    // hit 14. Corners are tested before single edges, so the 8-pixel corner
                    // squares resize diagonally.
                    int w = this.ClientSize.Width, h = this.ClientSize.Height, g = 8;   // resize hit band thickness
                    bool left = c.X <= g, right = c.X >= w - g, top = c.Y <= g, bottom = c.Y >= h - g;
                    int hit = 0;
                    if (left && top) hit = 13;  // HTTOPLEFT
                    else if (right && top) hit = 14;  // HTTOPRIGHT
                    else if (left && bottom) hit = 16;  // HTBOTTOMLEFT
                    else if (right && bottom) hit = 17;  // HTBOTTOMRIGHT
                    else if (left) hit = 10;  // HTLEFT
                    else if (right) hit = 11;  // HTRIGHT
                    else if (top) hit = 12;  // HTTOP
                    else if (bottom) hit = 15;  // HTBOTTOM
                    // A zero hit means the point is inside the border band, and base answers the
                    // hit test.
                    if (hit != 0)
                    {
                        m.Result = (IntPtr)hit;
                        return;
                    }
                }
                // Mouse activation is answered with activate directly, without calling base.
                if (m.Msg == WM_MOUSEACTIVATE)
                    m.Result = (IntPtr)1;   // MA_ACTIVATE
                else
                    base.WndProc(ref m);
            }
        }

        private void ApplyWindowStabilization()
        {
            // Forces Normal state, then recurses through every nested container so each
            // DataGridView gets DoubleBuffered(true).
            WindowState = FormWindowState.Normal;
            EnableDoubleBufferingOnGrids(this);
        }

        private static void EnableDoubleBufferingOnGrids(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                DataGridView g = c as DataGridView;
                if (g != null) g.DoubleBuffered(true);
                if (c.HasChildren) EnableDoubleBufferingOnGrids(c);
            }
        }

        // Restoring from minimized puts the last normal size back; every non-minimized resize
        // schedules one full-window redraw shortly afterwards.
        protected override void OnResize(System.EventArgs e)
        {
            // The base handler runs first, so Resize subscribers see the change before the
            // bookkeeping below.
            base.OnResize(e);

            // While minimized no bounds are recorded, so _lastGoodBounds keeps the last normal
            // size.
            if (WindowState == FormWindowState.Minimized)
            {
                _wasMinimized = true;
                return;
            }

            if (_wasMinimized)
            {
                _wasMinimized = false;
                // Only the size is put back, not the position, and only after the current resize
                // finishes, through BeginInvoke; _restoringBounds keeps resizes in between from
                // overwriting _lastGoodBounds.
                if (_lastGoodBounds.Width > 0)
                {
                    _restoringBounds = true;
                    System.Drawing.Size targetSize = _lastGoodBounds.Size;
                    this.BeginInvoke(new Action(() =>
                    {
                        // The form may be disposed or no longer Normal by the time this runs; then
                        // only the flag is cleared.
                        if (!this.IsDisposed && this.WindowState == FormWindowState.Normal)
                            this.Size = targetSize;
                        _restoringBounds = false;
                    }));
                }
            }
            else if (!_restoringBounds)
            {
                // Every normal resize that isn't part of a restore records the current bounds.
                _lastGoodBounds = this.Bounds;
            }

            // The timer is created once and restarted on every non-minimized resize, so a burst of
            // resizes less than 30 ms apart ends in a single redraw 30 ms after the last one.
            if (_restoreRedrawTimer == null)
            {
                const uint RDW_INVALIDATE = 0x1, RDW_ALLCHILDREN = 0x80, RDW_FRAME = 0x100;
                _restoreRedrawTimer = new Timer { Interval = 30 };
                _restoreRedrawTimer.Tick += (s, args) =>
                {
                    _restoreRedrawTimer.Stop();
                    // Skips the redraw if the form is disposed, has no handle, or has been
                    // minimized again.
                    if (this.IsDisposed || !this.IsHandleCreated || WindowState == FormWindowState.Minimized) return;
                    // Invalidates the frame and every child window in one call.
                    RedrawWindow(this.Handle, IntPtr.Zero, IntPtr.Zero, RDW_INVALIDATE | RDW_ALLCHILDREN | RDW_FRAME);
                };
            }
            _restoreRedrawTimer.Stop();
            _restoreRedrawTimer.Start();
        }
    }
}
