/*
 * Runs single calibration items and tolerance test sweeps against the SMU through `command`, and
 * mirrors their progress into `dataGridView2`. RunItemToDgv2 sets the probe, CC/CV mode, range and
 * compliance, then writes base coefficients, powers on, sources and measures two DAC points,
 * computes and stores the result, and may run the plus/minus extension blocks. RunTestItem uses
 * the same setup and walks the configured test points. Each point's reference and MOTiV readings
 * are compared against a percent-plus-offset tolerance. Grid writes go through the `_mainVm` row
 * models when they exist and otherwise through the grid's rows, keyed by the label text in column
 * 0. The run-stage highlight keeps one highlighted row at a time, with its saved colours in
 * `_stageRowIdx`, `_stageOld0` and `_stageOld1`.
 */
using KST2450_Communication;
using MaterialSkin.Controls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.Drawing.Design;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;
using static SMU_Auto_Cailbration.Measurement;
using static System.Net.Mime.MediaTypeNames;
using static SMU_Auto_Cailbration.ConfigDialog;
using Application = System.Windows.Forms.Application;
using Button = System.Windows.Forms.Button;
using CheckBox = System.Windows.Forms.CheckBox;
using Control = System.Windows.Forms.Control;
using LinkLabel = System.Windows.Forms.LinkLabel;
using Orientation = System.Windows.Forms.Orientation;
using TextBox = System.Windows.Forms.TextBox;
using Timer = System.Windows.Forms.Timer;


namespace SMU_Auto_Cailbration
{
    public partial class Main : Form
    {
        /// <summary>
        /// Returns true only when every point's error is within the allowed band. On a gross path
        /// mismatch it sets `_measPathBad` and returns the current `overall` at once, leaving
        /// `tc.Results` and `tc.OverallResult` unchanged. A cancellation or a failed read throws
        /// out of the method instead.
        /// </summary>
        async Task<bool> RunTestItem(CalibrationItem item, string group, string category, string range, System.Threading.CancellationToken token)
        {
            var tc = GetOrCreateTestConfig(group, category, range);
            // Unparsable tolerance text becomes 0, so with both values at 0 a point passes only
            // when error is exactly 0.
            double tolPct = double.TryParse(tc.TolerancePercent, out var pctVal) ? pctVal : 0;
            double tolOff = double.TryParse(tc.ToleranceOffset, out var offVal) ? offVal : 0;
            int srcDelay = int.TryParse(tc.StableDelay, out var delVal) ? delVal : 0;

            string un = item.UsesVoltageRange ? "V" : "A";
            string vc = item.UsesVoltageRange ? "Voltage" : "Current";
            // Any non-null AuxType makes this an auxiliary item, measured through the PD path and
            // sourced from the external 2450.
            bool isAux = item.AuxType != null;

            // The output is switched on before any of the setup commands below, because the
            // early-on case has to come first.
            if (UsesEarlyPowerOn(item))
            {
                Console.WriteLine($"[임시] Test {item.Category} {item.RangeName} — 설정 전 출력 ON + {EarlyPowerOnSettleMs}ms 대기");
                await command.SendTransmitOutputOnAsync();
                await Task.Delay(EarlyPowerOnSettleMs, token);
            }

            if (!isAux)
            {
                if (item.Probe == ProbeMode.FourProbe) await command.SendTransmit4ProbeAsync(); else await command.SendTransmit2ProbeAsync();
                if (item.Mode == CalMode.CV) await command.SendTransmitCCCVAsync(); else await command.SendTransmitCCCCAsync();
                // Range readback verification is requested only for measure and limit items, and
                // the same flag is passed to both the main and the opposite range command.
                bool verifyRange = item.IsMeasure || item.IsLimit;
                if (item.UsesVoltageRange)
                {
                    await command.SendTransmitVoltageRangeAsync(range, verifyRange);
                    // The opposite axis gets the fixed index from FixedOppositeRangeIndex, not the
                    // test range, so that it does not follow the point values.
                    await command.SendTransmitCurrentAutoRangeAsync(FixedOppositeRangeIndex(item), verifyRange);
                }
                else
                {
                    await command.SendTransmitCurrentRangeAsync(range, verifyRange);
                    await command.SendTransmitVoltageAutoRangeAsync(FixedOppositeRangeIndex(item), verifyRange);
                }
                await ApplySourceLimitsAsync(item);
            }
            else
            {
                // PD mode is given true only for the exact AuxType "VAux"; every other aux type
                // takes the current side.
                await command.SetPdModeAsync(item.AuxType == "VAux");
                await command.SetPdRangeAsync(WriteCalRangeIndex(item));
                await Setup2450SourceAsync(item.AuxType == "VAux", item);
            }

            await ApplyLowCurrentSetupAsync(item);
            await ApplyMotivNplcAsync(item);

            // For limit items the first test point goes to power-on, so the output starts at point
            // 0. That is why the loop sends a limit DAC only from the second point on.
            bool limitTestOpp = !isAux && item.IsLimit && LimitTestOppositeMode;
            await PowerOnAfterSetupAsync(token, item, (!isAux && item.IsLimit && tc.Points.Count > 0) ? tc.Points[0] : null, limitTestOpp);

            bool overall = true;
            var results = new List<TestPointResult>();

            try
            {
                for (int i = 0; i < tc.Points.Count; i++)
                {
                    token.ThrowIfCancellationRequested();

                    // An unparsable point string becomes 0.0, while `tc.Points[i]` is still passed
                    // on as the raw string for DAC output.
                    double p = double.TryParse(tc.Points[i], out var pv) ? pv : 0;
                    int n = i + 1;
                    string srcLabel = TestSourceRowLabel(item, n, vc, un);
                    string delayLabel = item.IsLimit ? "Delay" : $"Delay {n}";
                    string realLabel = TestRealRowLabel(item, n, un);

                    SetRunStage(srcLabel);

                    // Limit items always use StableDelay. Other items use the delay at the same
                    // index in PointDelays when it exists and parses, else StableDelay. Example:
                    // PointDelays ["500"] with three points gives 500, srcDelay, srcDelay.
                    int ptDelay = item.IsLimit ? srcDelay
                        : (i < tc.PointDelays.Count && int.TryParse(tc.PointDelays[i], out var parsedDelay)) ? parsedDelay : srcDelay;

                    double reference, motiv;

                    if (isAux)
                    {
                        bool sourceV = item.AuxType == "VAux";
                        // The 2450 is set to the point level first, then the delay runs. The
                        // 2450's own readback becomes the reference and the PD reading becomes
                        // MOTiV.
                        await Set2450LevelAsync(sourceV, p);
                        SetRunStage(delayLabel);
                        await Task.Delay(ptDelay, token);
                        SetRunStage(realLabel);
                        reference = await Read2450SourceAsync(sourceV);
                        motiv = await command.GetPdAsync();
                    }
                    else
                    {
                        if (item.IsLimit)
                        {
                            // Point 0 was already applied by PowerOnAfterSetupAsync, so sending it
                            // again is skipped.
                            if (i > 0)
                                await SendLimitDacAsync(item, tc.Points[i]);
                        }
                        else
                        {
                            // The raw point string is stored in state before the DAC amplitude
                            // command is sent for this point.
                            state.TargetVoltage = tc.Points[i];
                            await command.SendTransmitDacOutputAmplAsync();
                        }

                        // Limit items show no delay stage, so the highlight stays on the limit
                        // point row while settling.
                        if (!item.IsLimit) SetRunStage(delayLabel);
                        await SettleLowCurrentOrDelayAsync(item, ptDelay, token);
                        SetRunStage(realLabel);

                        var (dmm, smu) = await ReadPointAsync(item, 1, 0, token);

                        // For ReadsSmu items MOTiV is the SMU reading. Otherwise MOTiV is the
                        // programmed point value, and only the external reading is measured.
                        if (item.ReadsSmu) { reference = dmm; motiv = smu; }
                        else { reference = dmm; motiv = p; }
                    }

                    // The gross-mismatch check runs only with DiagnoseCcSourcePath set and an
                    // eligible item. It compares against the floor for the item's range and aborts
                    // the sweep before the tolerance check.
                    if (DiagnoseCcSourcePath && ReconnectEligible(item)
                        && IsPathGrossMismatch(reference, motiv, PathFloorFor(item)))
                    {
                        _measPathBad = true;
                        Console.WriteLine($"[재연결] {item.DisplayName}: Test 포인트 {i + 1} 총불일치(ref={reference:G4} vs {motiv:G4}) → 스위치 재이동 후 재확인");
                        return overall;
                    }

                    // The band is tolPct % of |theoretical| plus tolOff, where theoretical is the
                    // reference for ReadsSmu items and the point value otherwise. Example: tolPct
                    // 0.1, tolOff 0.001, theoretical 10 gives allowed 0.011, so an error of 0.005
                    // passes.
                    double error = Math.Abs(motiv - reference);
                    double theoretical = item.ReadsSmu ? reference : motiv;
                    double allowed = tolPct / 100.0 * Math.Abs(theoretical) + tolOff;
                    bool pass = error <= allowed;
                    if (!pass) overall = false;

                    // The percentage is error relative to the allowed band, not to the reading.
                    // With the numbers above it is 0.005/0.011 = 45.455 %, and 100 % sits exactly
                    // on the limit.
                    double errorPct = ComputeErrorPercent(error, allowed);

                    // The grid is updated only while following the run, but results are collected
                    // either way.
                    if (_followRunning)
                        UpdateTestResultRow(i + 1, reference, motiv, allowed, error, errorPct, pass, vc, un, item);

                    // Results are kept as G6/F3 strings, which FormatTestErrorPct can parse back
                    // later.
                    results.Add(new TestPointResult
                    {
                        Reference = reference.ToString("G6"), Motiv = motiv.ToString("G6"),
                        Allowed = allowed.ToString("G6"), Error = error.ToString("G6"), ErrorPercent = errorPct.ToString("F3"), Pass = pass
                    });
                }
            }
            finally
            {
                // The auxiliary source output is always turned off after the point loop, also
                // on the early gross-mismatch exit, when a read throws or the run is cancelled.
                if (isAux) await gpib.WriteGpibAuxAsync(":OUTP OFF");
            }

            // Results replace the previous list only when the loop finishes all points.
            tc.Results = results;
            tc.OverallResult = overall ? "PASS" : "FAIL";
            if (_followRunning)
                SetTestCellByLabel("Overall Result", tc.OverallResult);
            return overall;
        }

        /// <summary>
        /// Current items whose range is not high go through the low-current averaging. Other
        /// current items and all voltage items take their own averaging path. RunTestItem asks for
        /// one sample with no delay.
        /// </summary>
        async Task<(double dmm, double smu)> ReadPointAsync(CalibrationItem item, int count, int delay,
            System.Threading.CancellationToken token)
        {
            bool isCurrent = item.MeasuresCurrent;
            bool isLow = isCurrent && !IsHighCurrent(item.RangeName);
            if (isLow) return await GetAverageReadingLowCurrentAsync(count, delay, token);
            if (isCurrent) return await GetAverageReadingCurrentAsync(count, delay, token);
            return await GetAverageReadingAsync(count, delay, token);
        }



        void SetTestCellByLabel(string label, string value) =>
            SetTestCellByLabel(dataGridView2, label, value);

        /// <summary>
        /// Only the first row whose label matches is written. An unmatched label is a silent no-op.
        /// The view-model path invalidates only cell (1, r) so that just the value cell repaints.
        /// </summary>
        void SetTestCellByLabel(DataGridView dgv, string label, string value)
        {
            if (ReferenceEquals(dgv, dataGridView2) && _mainVm != null)
            {
                for (int r = 0; r < _mainVm.Count; r++)
                    if (_mainVm[r].Label == label) { _mainVm[r].Value = value; dgv.InvalidateCell(1, r); return; }
            }
            else
            {
                foreach (DataGridViewRow row in dgv.Rows)
                    if ((row.Cells[0].Value?.ToString() ?? "") == label) { row.Cells[1].Value = value; return; }
            }
        }

        /// <summary>
        /// These label strings are the lookup keys for SetTestCellByLabel and SetRunStage, so they
        /// must stay identical to the grid's row labels.
        /// </summary>
        static string TestRealRowLabel(CalibrationItem item, int n, string un) =>
            item?.AuxType != null ? $"MOTiV {n} ({un})" : $"Real {n} ({un})";

        /// <summary>
        /// Limit items take LimitPointLabel, aux items take the "SMU … Source" form, and every
        /// other item takes the "Source Step" form.
        /// </summary>
        static string TestSourceRowLabel(CalibrationItem item, int n, string vc, string un)
        {
            if (item != null && item.IsLimit)
                return LimitPointLabel(item, n);
            if (item != null && item.AuxType != null)
                return $"SMU {vc} Source {n} ({un})";
            return $"{vc} Source Step {n} ({un})";
        }

        static string TestMeasureRowLabel(CalibrationItem item, int n, string vc, string un) =>
            item?.AuxType != null ? $"SMU {vc} Measure {n} ({un})" : $"{vc} Measure Step {n} ({un})";

        void UpdateTestResultRow(int n, double reference, double motiv, double allowed,
            double error, double errorPct, bool pass, string vc, string un, CalibrationItem item)
        {
            // For aux items the SMU value (reference) goes in the measure row and the MOTiV value
            // in the Real/MOTiV row. Non-aux items put MOTiV in the measure row and the external
            // reference in the Real row.
            bool isAux = item?.AuxType != null;
            SetTestCellByLabel(TestMeasureRowLabel(item, n, vc, un), (isAux ? reference : motiv).ToString("G6"));
            SetTestCellByLabel(TestRealRowLabel(item, n, un), (isAux ? motiv : reference).ToString("G6"));
            SetTestCellByLabel($"Allowed {n} ({un})", allowed.ToString("G6"));
            SetTestCellByLabel($"Error {n} ({un})", error.ToString("G6") + " (" + errorPct.ToString("F3") + "%)");
            // Only the value column of the error row is tinted, green for pass and red for fail.
            SetTestRowColor($"Error {n} ({un})", pass
                ? Color.FromArgb(200, 255, 200)
                : Color.FromArgb(255, 200, 200));
            // Update forces a repaint now, so the row shows before the next awaited instrument
            // call.
            dataGridView2.Update();
        }

        /// <summary>
        /// A zero band gives 0 % instead of an infinite or NaN result.
        /// </summary>
        static double ComputeErrorPercent(double error, double denom)
        {
            double den = Math.Abs(denom);
            return den == 0.0 ? 0.0 : (error / den) * 100.0;
        }

        /// <summary>
        /// Rebuilds the "error (pct%)" text from stored strings, deriving Error and ErrorPercent
        /// when they are empty. A reference or MOTiV string that is non-empty but unparsable counts
        /// as 0. Returns an empty string when no percentage can be produced.
        /// </summary>
        static string FormatTestErrorPct(TestPointResult r, CalibrationItem item)
        {
            double.TryParse(r.Reference, out var refV);
            double.TryParse(r.Motiv, out var motV);
            bool both = !string.IsNullOrEmpty(r.Reference) && !string.IsNullOrEmpty(r.Motiv);

            string error = r.Error;
            if (string.IsNullOrEmpty(error) && both)
                error = Math.Abs(motV - refV).ToString("G6");

            string pctStr = r.ErrorPercent;
            if (string.IsNullOrEmpty(pctStr) && both && double.TryParse(r.Allowed, out var allowedV))
                pctStr = ComputeErrorPercent(Math.Abs(motV - refV), allowedV).ToString("F3");

            if (string.IsNullOrEmpty(pctStr)) return "";
            return error + " (" + pctStr + "%)";
        }

        void SetTestRowColor(string label, Color color) => SetTestRowColor(dataGridView2, label, color);

        /// <summary>
        /// Sets only the value column's back colour (Back1 or Cells[1]) of the first matching row.
        /// </summary>
        void SetTestRowColor(DataGridView dgv, string label, Color color)
        {
            if (ReferenceEquals(dgv, dataGridView2) && _mainVm != null)
            {
                for (int r = 0; r < _mainVm.Count; r++)
                    if (_mainVm[r].Label == label)
                    {
                        _mainVm[r].Back1 = color;
                        dgv.InvalidateRow(r);
                        return;
                    }
            }
            else
            {
                foreach (DataGridViewRow row in dgv.Rows)
                    if ((row.Cells[0].Value?.ToString() ?? "") == label)
                    {
                        row.Cells[1].Style.BackColor = color;
                        return;
                    }
            }
        }

        /// <summary>
        /// Clamps the magnitude into the span of the table's finite entries (double.MaxValue
        /// entries are ignored) and keeps the sign. Example: table {1e-6, 1e-3, MaxValue} turns -5
        /// into -1e-3 and 1e-9 into 1e-6. NaN passes through, and a table with no finite entries
        /// makes Max throw.
        /// </summary>
        static double ClampLimit(double val, double[] table)
        {
            if (double.IsNaN(val)) return double.NaN;
            double vmax = table.Where(x => x < double.MaxValue).Max();
            double vmin = table.Where(x => x < double.MaxValue).Min();
            double mag = Math.Abs(val);
            if (mag > vmax) mag = vmax;
            else if (mag < vmin) mag = vmin;
            return val < 0 ? -mag : mag;
        }

        /// <summary>
        /// Compliance equals the magnitude of compRange times OppositeLimitHeadroom. compRange is
        /// the item's own range for limit items and the fixed opposite range otherwise. Values are
        /// written with F15 in the invariant culture, so the decimal separator is always a dot. CV
        /// items get a current limit and CC items get a voltage limit.
        /// </summary>
        async Task ApplySourceLimitsAsync(CalibrationItem item)
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            string grp = item.IsLimit ? "Limit" : item.IsMeasure ? "Measure" : "Source";
            string compRange = item.IsLimit ? item.RangeName : FixedOppositeRange(item);
            double lim = RangeMagnitude(compRange) * OppositeLimitHeadroom;
            string pos = lim.ToString("F15", inv);
            string neg = (-lim).ToString("F15", inv);

            if (item.Mode == CalMode.CV)
            {
                await command.SetCurrentLimitAsync(pos);
                Console.WriteLine($"[compliance] {grp} {item.RangeName} (mode=CV/전압소스) → 전류 compliance ILIMit = {compRange}×1.05 = {lim:G6} A  (전송값={pos})");
            }
            else
            {
                await command.SetVoltageLimitAsync(pos);
                Console.WriteLine($"[compliance] {grp} {item.RangeName} (mode=CC/전류소스) → 전압 compliance VLIMit = {compRange}×1.05 = {lim:G6} V  (전송값={pos})");
            }

            // Limit items stop after the SCPI compliance, so the dac2/dac3 boxes keep their limit
            // calibration values.
            if (item.IsLimit)
            {
                Console.WriteLine($"[compliance] {grp} {item.RangeName} → dac2/dac3 은 Limit 교정값이라 유지(덮지 않음). SCPI compliance 만 적용됨.");
                return;
            }

            if (!CoverDac2Dac3OnSourceMeasure)
            {
                Console.WriteLine($"[compliance] {grp} {item.RangeName} → dac2/dac3 잔류 덮기 비활성화 (SCPI compliance 만 적용됨)");
                return;
            }

            // Only for source/measure items with CoverDac2Dac3OnSourceMeasure set: the high and
            // low boxes are set to the symmetric window ±lim.
            await command.SendTransmitHighLimitAsync(pos);
            await command.SendTransmitLowLimitAsync(neg);
            Console.WriteLine($"[compliance] {grp} {item.RangeName} → dac2/dac3 창 = [{-lim:G6}, {lim:G6}] (반대축 {compRange} 잔류 덮기)");
        }

        /// <summary>
        /// Diagnostic only: it queries the SMU's own current and voltage, which adds two instrument
        /// round trips per limit point, and logs them beside the DAC boxes and the external DMM
        /// value.
        /// </summary>
        async Task LogLimitDiagAsync(CalibrationItem item, int pointNo, string calBoxValue, double dmm)
        {
            double iSelf = await command.GetCurrentAsync();
            double vSelf = await command.GetVoltageAsync();
            string ownBox = item.IsHighLimit ? "dac3(High)" : "dac2(Low)";
            string oppBox = item.IsHighLimit ? "dac2(Low)" : "dac3(High)";
            double vlim = RangeMagnitude(item.RangeName) * OppositeLimitHeadroom;
            Console.WriteLine($"[Limit진단] P{pointNo} {item.DisplayName} "
                + $"| dac0소싱={item.LimitStep} | 교정 {ownBox}={calBoxValue} | 반대 {oppBox}={OppositeLimitBoxValue(item, LimitTestOppositeMode)} "
                + $"| VLIMit≈{vlim:G6} "
                + $"| SMU MEAS:CURR={iSelf:G6}A MEAS:VOLT={vSelf:G6}V "
                + $"| 외부DMM={dmm:G6}");
        }

        /// <summary>
        /// True for the four CC limit categories (high/low, 2P/4P), which take CcLimitCurrentLimit
        /// instead of the fixed CV limit.
        /// </summary>
        static bool IsCcLimitCategory(CalCategory c) =>
            c == CalCategory.CC_High_Limit_2P || c == CalCategory.CC_High_Limit_4P
            || c == CalCategory.CC_Low_Limit_2P || c == CalCategory.CC_Low_Limit_4P;

        /// <summary>
        /// Both targets are capped at the largest finite current range limit.
        /// </summary>
        double ComputeCvCurrentLimit(CalibrationItem item)
        {
            double maxHardware = CurrentRangeLimits.Where(x => x < double.MaxValue).Max();
            double target = IsCcLimitCategory(item.Category) ? CcLimitCurrentLimit : CvCurrentLimitFixed;
            return Math.Min(target, maxHardware);
        }

        /// <summary>
        /// For resistor indexes 1–15 with a positive range, the limit is twice the load voltage,
        /// capped at hardware maximum. Example: 1 mA into 1000 Ω gives 1 V load and a 2 V limit.
        /// Any other case returns the hardware maximum.
        /// </summary>
        double ComputeCcVoltageLimit(CalibrationItem item)
        {
            double maxHardware = VoltageRangeLimits.Where(x => x < double.MaxValue).Max();
            double rangeVal = RangeMagnitude(item.RangeName);

            GroupAndCategoryOf(item.Category, out var group, out var category);
            int resIdx = ResistorIndexFor(group, category, item.RangeName);

            if (resIdx >= 1 && resIdx <= 15 && rangeVal > 0)
            {
                double loadVoltage = rangeVal * ResistorOhms[resIdx];
                double target = loadVoltage * 2.0;
                return Math.Min(target, maxHardware);
            }
            return maxHardware;
        }

        void LiveRenderItem(CalibrationItem item, string title)
        {
            if (!_followRunning) return;
            RenderItemToGrid2(dataGridView2, item, title, true);
            ApplyRunStageHighlight();
        }

        /// <summary>
        /// The label is stored even when not following, so ApplyRunStageHighlight can pick it up
        /// later.
        /// </summary>
        void SetRunStage(string label)
        {
            _runStageLabel = label;
            if (_followRunning) ApplyRunStageHighlight();
        }

        /// <summary>
        /// First restores the colours saved for the previously highlighted row, then highlights the
        /// first row matching `_runStageLabel` and saves its colours. At most one row is ever
        /// highlighted. When not following, or when the label is empty, it only clears the old
        /// highlight.
        /// </summary>
        void ApplyRunStageHighlight()
        {
            if (dataGridView2 == null) return;

            if (_mainVm != null)
            {
                if (_stageRowIdx >= 0 && _stageRowIdx < _mainVm.Count)
                {
                    _mainVm[_stageRowIdx].Back0 = _stageOld0;
                    _mainVm[_stageRowIdx].Back1 = _stageOld1;
                    dataGridView2.InvalidateRow(_stageRowIdx);
                }
                _stageRowIdx = -1;

                if (!_followRunning || string.IsNullOrEmpty(_runStageLabel)) return;
                for (int r = 0; r < _mainVm.Count; r++)
                {
                    if (_mainVm[r].Label != _runStageLabel) continue;
                    _stageRowIdx = r;
                    _stageOld0 = _mainVm[r].Back0;
                    _stageOld1 = _mainVm[r].Back1;
                    _mainVm[r].Back0 = RunStageColor;
                    _mainVm[r].Back1 = RunStageColor;
                    dataGridView2.InvalidateRow(r);
                    EnsureRowVisible(r);
                    break;
                }
            }
            else
            {
                if (_stageRowIdx >= 0 && _stageRowIdx < dataGridView2.Rows.Count)
                {
                    var oldRow = dataGridView2.Rows[_stageRowIdx];
                    oldRow.Cells[0].Style.BackColor = _stageOld0;
                    oldRow.Cells[1].Style.BackColor = _stageOld1;
                }
                _stageRowIdx = -1;

                if (!_followRunning || string.IsNullOrEmpty(_runStageLabel)) return;
                for (int r = 0; r < dataGridView2.Rows.Count; r++)
                {
                    var row = dataGridView2.Rows[r];
                    string label = row.Cells[0].Value?.ToString() ?? "";
                    if (label != _runStageLabel) continue;
                    _stageRowIdx = r;
                    _stageOld0 = row.Cells[0].Style.BackColor;
                    _stageOld1 = row.Cells[1].Style.BackColor;
                    row.Cells[0].Style.BackColor = RunStageColor;
                    row.Cells[1].Style.BackColor = RunStageColor;
                    EnsureRowVisible(r);
                    break;
                }
            }
        }

        void EnsureRowVisible(int idx) => ScrollRowToMiddle(dataGridView2, idx);

        /// <summary>
        /// Puts the row near the middle by setting the first displayed row to idx - visible/2,
        /// clamped to [0, total - visible]. Example: total 50, visible 10 gives idx 3 → 0, idx 25 →
        /// 20, idx 48 → 40. Nothing scrolls when all rows fit, and grid exceptions are swallowed.
        /// </summary>
        void ScrollRowToMiddle(DataGridView dgv, int idx)
        {
            try
            {
                int total = dgv.Rows.Count;
                if (idx < 0 || idx >= total) return;
                int visible = dgv.DisplayedRowCount(false);
                if (visible <= 0 || total <= visible) return;
                int half = visible / 2;
                int first = idx - half;
                if (first < 0) first = 0;
                int maxFirst = total - visible;
                if (first > maxFirst) first = maxFirst;
                if (dgv.FirstDisplayedScrollingRowIndex != first)
                    dgv.FirstDisplayedScrollingRowIndex = first;
            }
            catch { }
        }

        /// <summary>
        /// Only the "200pA" range has extra plus/minus levels.
        /// </summary>
        internal static bool RangeHasExtraLevels(string range) => range == "200pA";

        /// <summary>
        /// Sets item.Status to "Running", runs the same setup as RunTestItem (with item.RangeName
        /// as the range), measures two points into the item, then computes, saves, renders,
        /// optionally writes the calibration and runs the extension. Cancellation throws out at the
        /// checks between steps.
        /// </summary>
        async Task RunItemToDgv2(CalibrationItem item, string title, System.Threading.CancellationToken token)
        {
            item.Status = "Running";

            // ★ 임시 — 출력 선켜기는 Init 명령들(2T/4T, CC/CV, 레인지, 컴플라이언스)보다 "먼저".
            //   UsesEarlyPowerOn 은 설정 병합 결과에 따라 달라지므로 여기(Init 전)에서 계산해야 함.
            if (UsesEarlyPowerOn(item))
            {
                Console.WriteLine($"[임시] {item.Category} {item.RangeName} — 설정 전 출력 ON + {EarlyPowerOnSettleMs}ms 대기");
                await command.SendTransmitOutputOnAsync();
                await Task.Delay(EarlyPowerOnSettleMs, token);
            }

            if (item.Probe == ProbeMode.FourProbe) await command.SendTransmit4ProbeAsync(); else await command.SendTransmit2ProbeAsync();
            if (item.Mode == CalMode.CV) await command.SendTransmitCCCVAsync(); else await command.SendTransmitCCCCAsync();
            bool verifyRange = item.IsMeasure || item.IsLimit;
            if (item.UsesVoltageRange)
            {
                await command.SendTransmitVoltageRangeAsync(item.RangeName, verifyRange);
                await command.SendTransmitCurrentAutoRangeAsync(FixedOppositeRangeIndex(item), verifyRange);
            }
            else
            {
                await command.SendTransmitCurrentRangeAsync(item.RangeName, verifyRange);
                await command.SendTransmitVoltageAutoRangeAsync(FixedOppositeRangeIndex(item), verifyRange);
            }
            await ApplySourceLimitsAsync(item);

            await ApplyLowCurrentSetupAsync(item);
            await ApplyMotivNplcAsync(item);

            // Source and measure items get ratio 1, offset 0 written for their range before
            // measuring. A null command from BuildWriteCalCommand skips this step.
            if (item.IsSource || item.IsMeasure)
            {
                var identity = new CalibrationItem { RangeName = item.RangeName, Category = item.Category, AuxType = item.AuxType, Ratio = 1.0, Offset = 0.0 };
                var idCmd = BuildWriteCalCommand(identity);
                if (idCmd != null)
                {
                    Console.WriteLine($"[Init] Base 계수 1,0: {idCmd}");
                    await command.SendCalCommandAsync(idCmd);
                }
                if (item.UsesPlusMinusExtension)
                {
                    // The range index is sent as uppercase hex. Source items get "-1 0" and
                    // measure items get "1 0" for both the Minus and Plus coefficients, at the
                    // base and at each extra level.
                    string hx = WriteCalRangeIndex(item).ToString("X");
                    string mp = item.IsSource ? "-1 0" : "1 0";
                    Console.WriteLine($"[Init] Minus 계수 {mp}: {item.PlusMinusMinusCmd} {hx} {mp}");
                    await command.SendCalCommandAsync($"{item.PlusMinusMinusCmd} {hx} {mp}");
                    Console.WriteLine($"[Init] Plus 계수 {mp}: {item.PlusMinusPlusCmd} {hx} {mp}");
                    await command.SendCalCommandAsync($"{item.PlusMinusPlusCmd} {hx} {mp}");
                    foreach (var lvl in item.ExtraLevels)
                    {
                        Console.WriteLine($"[Init L{lvl.Level}] Minus 계수 {mp}: {item.PlusMinusMinusCmd}{lvl.Suffix} {hx} {mp}");
                        await command.SendCalCommandAsync($"{item.PlusMinusMinusCmd}{lvl.Suffix} {hx} {mp}");
                        Console.WriteLine($"[Init L{lvl.Level}] Plus 계수 {mp}: {item.PlusMinusPlusCmd}{lvl.Suffix} {hx} {mp}");
                        await command.SendCalCommandAsync($"{item.PlusMinusPlusCmd}{lvl.Suffix} {hx} {mp}");
                    }
                }
            }

            // The reference command is reset to "0 0" for the base and each extra level for any
            // item using the extension, limit items included. The user values are sent later in
            // RunPlusMinusExtensionAsync.
            if (item.UsesPlusMinusExtension)
            {
                string hx = WriteCalRangeIndex(item).ToString("X");
                Console.WriteLine($"[{item.PlusMinusRefCmd}] 리셋: {item.PlusMinusRefCmd} {hx} 0 0");
                await command.SendCalCommandAsync($"{item.PlusMinusRefCmd} {hx} 0 0");
                foreach (var lvl in item.ExtraLevels)
                {
                    Console.WriteLine($"[{item.PlusMinusRefCmd}{lvl.Suffix}] 리셋: {item.PlusMinusRefCmd}{lvl.Suffix} {hx} 0 0");
                    await command.SendCalCommandAsync($"{item.PlusMinusRefCmd}{lvl.Suffix} {hx} 0 0");
                }
            }

            // Limit items power on at TargetDac1, so point 1 needs no DAC send, while point 2 is
            // sent with SendLimitDacAsync.
            await PowerOnAfterSetupAsync(token, item, item.IsLimit ? item.TargetDac1 : null, LimitTestOppositeMode);
            int count = item.AverageCount;
            int sampleDelay = item.SamplingDelay;

            if (item.IsLimit)
            {
                string vun = item.UsesVoltageRange ? "V" : "A";

                token.ThrowIfCancellationRequested();
                SetRunStage(LimitPointLabel(item, 1));
                await SettleLowCurrentOrDelayAsync(item, item.SourceDelay, token);
                SetRunStage("Real 1 (" + vun + ")");
                await MeasurePointToItem(item, true, count, sampleDelay, title,
                    token);
                await LogLimitDiagAsync(item, 1, item.TargetDac1, item.Dmm1);

                token.ThrowIfCancellationRequested();
                SetRunStage(LimitPointLabel(item, 2));
                await SendLimitDacAsync(item, item.TargetDac2);
                await SettleLowCurrentOrDelayAsync(item, item.SourceDelay, token);
                SetRunStage("Real 2 (" + vun + ")");

                await MeasurePointToItem(item, false, count, sampleDelay, title,
                    token);
                await LogLimitDiagAsync(item, 2, item.TargetDac2, item.Dmm2);
            }
            else
            {
                string vc = item.UsesVoltageRange ? "Voltage" : "Current";
                string vun = item.UsesVoltageRange ? "V" : "A";

                token.ThrowIfCancellationRequested();
                SetRunStage(vc + " Source Step 1 (" + vun + ")");
                state.TargetVoltage = item.TargetDac1;
                await command.SendTransmitDacOutputAmplAsync();
                SetRunStage("Delay 1");
                await SettleLowCurrentOrDelayAsync(item, item.SourceDelay, token);

                // If the probe check fails, the method returns here. The second point, compute,
                // save, write-cal, extension and the final settle delay are all skipped.
                if (await ProbeFailedAsync(item, title, token)) return;

                SetRunStage("Real 1 (" + vun + ")");
                await MeasurePointToItem(item, true, count, sampleDelay, title,
                    token); //item.Dmm1, item.Smu1 등


                token.ThrowIfCancellationRequested();
                SetRunStage(vc + " Source Step 2 (" + vun + ")");
                state.TargetVoltage = item.TargetDac2;
                await command.SendTransmitDacOutputAmplAsync();
                SetRunStage("Delay 2");
                await SettleLowCurrentOrDelayAsync(item, item.SourceDelay2, token);

                // 2차소스 Real 2차측정
                SetRunStage("Real 2 (" + vun + ")");
                await MeasurePointToItem(item, false, count, sampleDelay, title,
                    token);
            }
                
            // The order matters: the computed ratio/offset must be stored on the item before it is
            // saved, rendered and written, and the extension runs only afterwards.
            ComputeAndStoreToItem(item);
            SaveItemResult(item);
            LiveRenderItem(item, title);
            await WriteCalIfEnabledAsync(item);

            if (item.UsesPlusMinusExtension)
                await RunPlusMinusExtensionAsync(item, title, token);

            // A cancellation during this final settle delay throws, so the DONE log is skipped.
            await Task.Delay(OutputOffSettleMs, token);
            Console.WriteLine($"[DONE] {title} 측정 완료 (Status={item.Status})");
        }

// ★ 3항목(-1, -2, Ext) 공통 +/- 순서 규칙(ShouldSwapPlusMinus)
static bool ShouldSwapPlusMinus(CalibrationItem item)
{
    if (item.IsMeasure) return false;             // Measure 항목은 교환 없음
    // Settings are read on every call, so a changed swap flag applies to the next item.
    var s = ConfigManager.Instance.Settings;
    switch (item.RangeName)                        // ±200pA / ±2nA 에서만 교환 저장(ON일 때)
    {
        case "200pA": return s.SwapPlusMinusSource200pA;
        case "2nA": return s.SwapPlusMinusSource2nA;
        default: return false;
    }
}

// ★ ±200pA 추가 레벨 목록 (ExtraPlusMinusLevels).
//   각 레벨의 Source 창/소싱시간은 레벨 설정값을 우선 (비어 있으면 기본값으로 폴백).
//   비대상 레인지는 빈 목록.
System.Collections.Generic.List<PlusMinusLevel> BuildExtraLevels(string rangeName,
    System.Collections.Generic.List<PlusMinusLevelConfig> cfgList,
    string baseDac1, string baseDac2, string baseDelay, string baseDelay2)
{
    // Builds one PlusMinusLevel per number in ExtraPlusMinusLevels, in that order, and only for
    // ranges with extra levels. Targets fall back to the base DAC strings via NonEmptyOr, and
    // delays fall back via ParseDelayOr.
    var list = new System.Collections.Generic.List<PlusMinusLevel>();
    if (!RangeHasExtraLevels(rangeName)) return list;
    if (ExtraPlusMinusLevels == null) return list;
    if (cfgList == null) cfgList = new System.Collections.Generic.List<PlusMinusLevelConfig>();
    foreach (int lv in ExtraPlusMinusLevels)
    {
        var cfgLv = cfgList.FirstOrDefault(x => x.Level == lv);
        // A level missing from cfgList is created and appended to it, so a caller's non-null list
        // grows. With a null cfgList, the new entries go into a local list that is then dropped.
        if (cfgLv == null) { cfgLv = new PlusMinusLevelConfig { Level = lv }; cfgList.Add(cfgLv); }
        list.Add(new PlusMinusLevel
        {
            Level = lv,
            MinusRef = cfgLv.MinusRef,
            PlusRef = cfgLv.PlusRef,
            MinusTargetDac1 = NonEmptyOr(cfgLv.Minus_TargetDac1, baseDac1),
            MinusTargetDac2 = NonEmptyOr(cfgLv.Minus_TargetDac2, baseDac2),
            MinusSourceDelay = ParseDelayOr(cfgLv.Minus_StableDelay, baseDelay),
            MinusSourceDelay2 = ParseDelayOr(cfgLv.Minus_StableDelay2, baseDelay2),
            PlusTargetDac1 = NonEmptyOr(cfgLv.Plus_TargetDac1, baseDac1),
            PlusTargetDac2 = NonEmptyOr(cfgLv.Plus_TargetDac2, baseDac2),
            PlusSourceDelay = ParseDelayOr(cfgLv.Plus_StableDelay, baseDelay),
            PlusSourceDelay2 = ParseDelayOr(cfgLv.Plus_StableDelay2, baseDelay2)
        });
    }
    return list;
}

/// <summary>
/// Example: level 2 with minus true gives "Minus2".
/// </summary>
static string ExtraBlockPrefix(int level, bool minus) => (minus ? "Minus" : "Plus") + level;

/// <summary>
/// Sends the user's Minus/Plus reference values (blank becomes "0"), runs the Minus block and then
/// the Plus block, optionally writes the swapped coefficients, runs each extra level, and saves the
/// item again.
/// </summary>
async Task RunPlusMinusExtensionAsync(CalibrationItem item, string title, System.Threading.CancellationToken token)
        {
            string hx = WriteCalRangeIndex(item).ToString("X");
            bool writeCal = WriteCalCheckBox != null && WriteCalCheckBox.Checked;

            string minusRef = string.IsNullOrWhiteSpace(item.MinusRef) ? "0" : item.MinusRef.Trim();
            string plusRef = string.IsNullOrWhiteSpace(item.PlusRef) ? "0" : item.PlusRef.Trim();
            Console.WriteLine($"[{item.PlusMinusRefCmd}] 사용자값: {item.PlusMinusRefCmd} {hx} {minusRef} {plusRef}");
            await command.SendCalCommandAsync($"{item.PlusMinusRefCmd} {hx} {minusRef} {plusRef}");

            await RunOnePlusMinusBlockAsync(item, title, "Minus", token);
            await RunOnePlusMinusBlockAsync(item, title, "Plus", token);

            // 임시-SWAP: 마지막 Plus 측정 후 Minus↔Plus 측정 계수를 교환해 저장 (Write CAL ON 일 때만)
            if (writeCal && ShouldSwapPlusMinus(item))
            {
                var inv = System.Globalization.CultureInfo.InvariantCulture;
                string mSlope = item.PlusRatio.ToString("F12", inv), mOff = item.PlusOffset.ToString("F18", inv);
                string pSlope = item.MinusRatio.ToString("F12", inv), pOff = item.MinusOffset.ToString("F18", inv);
                Console.WriteLine($"[임시-SWAP] Minus←Plus: {item.PlusMinusMinusCmd} {hx} {mSlope} {mOff}");
                await command.SendCalCommandAsync($"{item.PlusMinusMinusCmd} {hx} {mSlope} {mOff}");
                Console.WriteLine($"[임시-SWAP] Plus←Minus: {item.PlusMinusPlusCmd} {hx} {pSlope} {pOff}");
                await command.SendCalCommandAsync($"{item.PlusMinusPlusCmd} {hx} {pSlope} {pOff}");
                // "save" is sent only when the EEPROM box is also checked.
                if (EEPROMCheckBox != null && EEPROMCheckBox.Checked)
                    await command.SendCalCommandAsync("save");
            }

            // Extra levels run after the base swap and receive the same writeCal flag read at the
            // start of the method.
            foreach (var lvl in item.ExtraLevels)
                await RunExtraPlusMinusLevelAsync(item, lvl, title, writeCal, token);

            // ★ 3항목 실행 후 DAC0/Ratio/Offset + 구분 재저장 (Source: Cal Source Range / Measure: Read Cal Range = 실제 실행 레인지)
            SaveItemResult(item);
        }


        
    }
}
