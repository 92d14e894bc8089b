/*
 * Runs the checked calibration and test leaves of the tree against the instruments, then turns
 * each calibration item's two readings into a ratio and an offset. StartButton_Click collects the
 * checked leaves in tree order, reads the environment sensor, sets the NPLC and runs the init
 * prestep. For each leaf it moves the switches and runs a test or a calibration item, making a
 * second attempt when a path diagnostic sets the shared _measPathBad flag. The diagnostics compare
 * an external DMM reading with the SMU's own reading through IsPathGrossMismatch, using a
 * threshold floor from PathFloorFor. The finally block turns both outputs off, averages the start
 * and end environment readings, saves the configuration and resets the run state, while helper
 * methods roll leaf statuses up the tree and read or write column 1 of dataGridView1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using NationalInstruments.VisaNS;
using System.Threading;
using MaterialSkin.Controls;
using MaterialSkin;
using System.ComponentModel;
using SMU_Auto_Cailbration.Switching;
using System.Threading.Tasks;
using System.Net.Sockets;
using Newtonsoft.Json;

namespace SMU_Auto_Cailbration
{
    public partial class Main : Form
    {
        #region Start / Cancel 교정 루프

        /// <summary>
        /// Takes one averaged reading for a single calibration point, choosing the low-current,
        /// current or voltage reader from the item. When ReadsSmu is false only the DMM is read and
        /// smu stays 0.0. The result goes into the point 1 or point 2 fields depending on isFirst.
        /// ComputeAndStore needs both points filled before it can fit a line.
        /// </summary>
        async Task MeasurePoint(CalibrationItem item, ItemRowMap map, bool isFirst, int count, int delay, CancellationToken token = default(CancellationToken))
        {
            double smu = 0.0;
            bool isCurrent = item.MeasuresCurrent;
            // A current item counts as low-current whenever IsHighCurrent rejects its range name,
            // so voltage items can never take the low-current path.
            bool isLowCurrent = isCurrent && !IsHighCurrent(item.RangeName);
            double dmm;
            if (item.ReadsSmu)
            {
                if (isLowCurrent)
                {
                    var t = await GetAverageReadingLowCurrentAsync(count, delay, token);
                    dmm = t.Item1; smu = t.Item2;
                }
                else if (isCurrent)
                {
                    var t = await GetAverageReadingCurrentAsync(count, delay, token);
                    dmm = t.Item1; smu = t.Item2;
                }
                else
                {
                    var t = await GetAverageReadingAsync(count, delay, token);
                    dmm = t.Item1; smu = t.Item2;
                }
            }
            else
            {
                if (isLowCurrent) dmm = await GetAverageReadingDMMLowCurrentAsync(count, delay, token);
                else if (isCurrent) dmm = await GetAverageReadingDMMCurrentAsync(count, delay, token);
                else dmm = await GetAverageReadingDMMAsync(count, delay, token);
            }

            // Diagnosis runs after every point, so a mismatch on either point sets _measPathBad,
            // which the retry loop in StartButton_Click reads.
            await DiagnoseMeasurePathAsync(item, dmm);

            if (isFirst)
            {
                item.Dmm1 = dmm; item.Smu1 = smu;
                SetCellText(map.Dmm1, dmm.ToString("F18"));
                // The measure cell is written only when the SMU was actually read, so for DMM-only
                // items it keeps whatever text it already had.
                if (item.ReadsSmu) SetCellText(map.Measure1, smu.ToString("F18"));
            }
            else
            {
                item.Dmm2 = dmm; item.Smu2 = smu;
                SetCellText(map.Dmm2, dmm.ToString("F18"));
                if (item.ReadsSmu) SetCellText(map.Measure2, smu.ToString("F18"));
            }
            // Forces the grid to repaint now, so each point shows up while the rest of the run is
            // still awaiting.
            dataGridView1.Update();
        }

        // ===== 재연결 대상 판정 =====
        // CC/CV Limit 항목은 제외하고, Aux 항목은 VAux 만 대상으로 한다.
        bool ReconnectEligible(CalibrationItem item)
            => item != null && !item.IsLimit && (item.AuxType == null || item.AuxType == "VAux");

        // 극성 반전 또는 크기 비(3배 초과)로 경로 이상을 판정한다.
        private static bool IsPathGrossMismatch(double ext, double self, double floor)
        {
            // Worked example with floor 1e-3: ext 1.0 and self 0.2 give 1.0 > 3*0.2 = 0.6, so it
            // is a mismatch; ext 0.5e-3 and self 2e-3 give 2e-3 > 3*max(0.5e-3, 1e-3) = 3e-3,
            // which is false, so that pair passes.
            double extMag = Math.Abs(ext), selfMag = Math.Abs(self);
            if (extMag < floor && selfMag < floor) return false; // 둘 다 바닥값 미만 — 판정 불가
            // A sign flip counts only when both readings are above the floor, so noise of opposite
            // sign near zero is not reported.
            bool signFlip = (extMag > floor && selfMag > floor) && (Math.Sign(ext) != Math.Sign(self));
            // Dividing by at least the floor keeps a near-zero reading from making the ratio test
            // trip on noise.
            bool wayOff = Math.Max(extMag, selfMag) > 3.0 * Math.Max(Math.Min(extMag, selfMag), floor);
            return signFlip || wayOff;
        }

        // 경로 바닥값 = 측정 범위의 1% (전류 최소 1e-7, 전압 최소 1e-3)
        double PathFloorFor(CalibrationItem item)
        {
            // Example: a range magnitude of 10 gives max(0.1, 1e-3) = 0.1 for voltage, and 1e-6
            // for current gives max(1e-8, 1e-7) = 1e-7. A range of zero or less falls back to the
            // minimum floor.
            double range = RangeMagnitude(item.RangeName);
            double minFloor = item.MeasuresCurrent ? 1e-7 : 1e-3;
            return range > 0 ? Math.Max(0.01 * range, minFloor) : minFloor;
        }

        /// <summary>
        /// Compares the aux source readback with the PD reading for an aux item and flags the path
        /// on a gross mismatch. ReconnectEligible passes only null or "VAux", and the next check
        /// drops null, so AuxType is "VAux" past that point. This makes current false and the unit
        /// "V".
        /// </summary>
        void DiagnoseAuxPath(CalibrationItem item, double ref2450, double pd)
        {
            if (!DiagnoseCcSourcePath) return;
            if (!ReconnectEligible(item)) return;
            if (item.AuxType == null) return;
            bool current = item.AuxType == "CAux";
            if (!IsPathGrossMismatch(ref2450, pd, PathFloorFor(item))) return;
            _measPathBad = true;
            string unit = current ? "A" : "V";
            Console.WriteLine($"[진단] Aux {item.AuxType} {item.RangeName} | 2450={ref2450:G4}{unit} PD={pd:G4}{unit} "
                + "→ PD/Aux 경로 미접촉 의심 (MOTiV PD 가 2450 소스값과 불일치)");
        }

        /// <summary>
        /// Quick connection check that runs before a full measurement and returns true when the
        /// readings agree. For aux items it reads the source and the PD three times and compares
        /// only the final pair. Other items use a 3-sample DMM average with zero delay against one
        /// self reading of the same quantity.
        /// </summary>
        async Task<bool> ProbeConnectedAsync(CalibrationItem item, CancellationToken token)
        {
            if (item.AuxType != null)
            {
                bool sourceVoltage = item.AuxType == "VAux";
                double auxRef = 0.0;
                double auxPd = 0.0;
                for (int i = 0; i < 3; i++)
                {
                    // A "VAux" item reads the source as voltage; any other aux type reads it as
                    // current.
                    auxRef = await Read2450SourceAsync(sourceVoltage);
                    auxPd = await command.GetPdAsync();
                }
                return !IsPathGrossMismatch(auxRef, auxPd, PathFloorFor(item));
            }

            bool current = item.MeasuresCurrent;
            bool isLow = current && !IsHighCurrent(item.RangeName);
            double ext;
            // Uses the same low-current, current and voltage split as MeasurePoint, so the probe
            // takes the same DMM path as the full measurement.
            if (isLow) ext = await GetAverageReadingDMMLowCurrentAsync(3, 0, token);
            else if (current) ext = await GetAverageReadingDMMCurrentAsync(3, 0, token);
            else ext = await GetAverageReadingDMMAsync(3, 0, token);
            double self = current ? await command.GetCurrentAsync() : await command.GetVoltageAsync();
            return !IsPathGrossMismatch(ext, self, PathFloorFor(item));
        }

        /// <summary>
        /// Returns true when the caller should skip the full measurement because the quick probe
        /// found no contact. It returns false when diagnostics are off, when the item is not
        /// eligible, or when the probe agrees.
        /// </summary>
        async Task<bool> ProbeFailedAsync(CalibrationItem item, string title, CancellationToken token)
        {
            if (!DiagnoseCcSourcePath || !ReconnectEligible(item)) return false;
            if (await ProbeConnectedAsync(item, token)) return false;
            // Setting the shared flag makes the retry loop treat this as a path failure and move
            // the switches again.
            _measPathBad = true;
            Console.WriteLine("[재연결] " + title + ": 빠른 프로브 미접촉 → 풀 측정 건너뛰고 스위치 재이동 후 재확인");
            return true;
        }

        /// <summary>
        /// For CC mode the magnitude comes from LimitStep, falling back to 0.0 when it does not
        /// parse; every other mode uses the range magnitude.
        /// </summary>
        double LimitSourcedCurrentMagnitude(CalibrationItem item)
        {
            if (item.Mode == CalMode.CC)
                return Math.Abs(double.TryParse(item.LimitStep, out double step) ? step : 0.0);
            return RangeMagnitude(item.RangeName);
        }

        /// <summary>
        /// Checks that a non-aux Limit item actually draws the current it sources, by comparing
        /// that current with the SMU's measured current. Example: sourced 1e-3 A gives floor 1e-5;
        /// a reading of 1e-6 gives 1e-3 &gt; 3*max(1e-6, 1e-5) = 3e-5, so it sets the flag and
        /// returns true.
        /// </summary>
        async Task<bool> LimitProbeFailedAsync(CalibrationItem item, string title, CancellationToken token)
        {
            if (!DiagnoseCcSourcePath || item == null || !item.IsLimit || item.AuxType != null) return false;
            double sourced = LimitSourcedCurrentMagnitude(item);
            // A sourced value of zero, such as an unparsable LimitStep, gives nothing to compare
            // against, so the check passes.
            if (sourced <= 0) return false;
            double floor = Math.Max(0.01 * sourced, 1e-7);
            double self = await command.GetCurrentAsync();
            if (!IsPathGrossMismatch(sourced, self, floor)) return false;
            _measPathBad = true;
            Console.WriteLine($"[재연결] {title}: Limit 전류 미검출(소싱≈{sourced:G4}A vs MEAS:CURR={self:G4}A) → 스위치 재이동 후 재확인");
            return true;
        }

        /// <summary>
        /// Compares the DMM value from a finished point with the SMU's own reading and, on a gross
        /// mismatch, sets _measPathBad and logs a likely cause. Voltage items always get the
        /// floating-sense message. Current items are split into compliance plus an open path, or a
        /// plain open path, depending on how close the SMU voltage is to its limit.
        /// </summary>
        async Task DiagnoseMeasurePathAsync(CalibrationItem item, double dmm)
        {
            if (!DiagnoseCcSourcePath) return;
            if (!ReconnectEligible(item)) return;
            bool current = item.MeasuresCurrent;
            double self = current ? await command.GetCurrentAsync() : await command.GetVoltageAsync();
            double ext = dmm;
            if (!IsPathGrossMismatch(ext, self, PathFloorFor(item))) return;
            _measPathBad = true;
            string unit = current ? "A" : "V";
            string why;
            if (current)
            {
                double vMotiv = await command.GetVoltageAsync();
                // The voltage limit is estimated as the opposite range's magnitude times
                // OppositeLimitHeadroom; it is 0 when RangeMagnitude returns 0, and then railed is
                // false.
                double vLimit = RangeMagnitude(FixedOppositeRange(item)) * OppositeLimitHeadroom;
                // Example: vLimit 10 puts the threshold at 8, so an SMU voltage of 9 counts as
                // railed.
                bool railed = vLimit > 0 && Math.Abs(vMotiv) >= 0.8 * vLimit;
                double iSelf = Math.Abs(self);
                // Currents at or below 1e-12 give an infinite load instead of dividing by almost
                // zero.
                double rLoad = iSelf > 1e-12 ? Math.Abs(vMotiv) / iSelf : double.PositiveInfinity;
                why = railed
                    ? $"컴플라이언스+경로개방 의심: vMotiv≈{vMotiv:G4}V(VLIMit~{vLimit:G4}V) 부하≈{rLoad:G3}Ω → VLIMit 상향으론 해결 불가(하드웨어 개방 가능)"
                    : "개방(OPEN): MOTiV 는 소싱하는데 외부 DMM 엔 안 옴 → 직렬경로 단선/미접촉";
            }
            else
            {
                why = "DMM floating/센스경로 미접촉 의심: 외부 DMM 이 MOTiV 전압과 불일치";
            }
            Console.WriteLine($"[진단] {(current ? "CC" : "CV")} {item.RangeName} | ext={ext:G4}{unit} MOTiV={self:G4}{unit} → {why}");
        }

        /// <summary>
        /// Async event handler that runs the whole sequence. The _calRunning and _initRunning flags
        /// keep it from starting twice or overlapping an init run.
        /// </summary>
        private async void StartButton_Click(object sender, EventArgs e)
        {
            if (_calRunning || _initRunning) return;
            if (!isTcpConnected) { MessageBox.Show("먼저 장비에 연결하세요."); return; }

            List<TreeNode> leaves = CollectCheckedLeaves();
            if (leaves.Count == 0) { MessageBox.Show("트리에서 실행할 항목을 체크하세요."); return; }

            // The dump goes to the log before anything moves, and run colours from the previous
            // run are cleared.
            DumpRunTargets(leaves);
            ResetTreeRunColors();
            treeView1.CollapseAll();
            _expandedRunRange = null;

            // The previous token source is disposed before a new one is made, and this token is
            // what every step checks for cancellation.
            _calCts?.Dispose();
            _calCts = new CancellationTokenSource();
            CancellationToken token = _calCts.Token;

            StartTimeTextBox.Text = DateTime.Now.ToString("HH:mm:ss");
            EndTimeTextBox.Text = "";
            _runStartTime = DateTime.Now;
            TimeTextBox.Text = "00:00:00";
            StartElapsedTimer();

            // Start readings are kept in locals so the finally block can average them with the end
            // readings.
            bool envStartOk = false;
            double startTemp = 0.0;
            double startHum = 0.0;

            // The flags and buttons are set before the try, so the finally block always restores
            // them.
            _calRunning = true;
            _followRunning = true;
            StartButton.Enabled = false;
            InitButton.Enabled = false;
            SetRunButtonsUi(true);
            bool completedAll = false;
            try
            {
                var envStart = await ReadSensorSafeAsync();
                if (envStart.ok)
                {
                    envStartOk = true;
                    startTemp = envStart.temp;
                    startHum = envStart.hum;
                    TemperatureTextBox.Text = startTemp.ToString("F1");
                    HumidityTextBox.Text = startHum.ToString("F1");
                    Console.WriteLine($"[ENV] 시작값 온도 {startTemp:F1}℃, 습도 {startHum:F1}%");
                }

                // The NPLC index is clamped before lookup; if the text does not parse as a double,
                // the SMU NPLC is left unchanged for all three functions.
                if (double.TryParse(NplcValues[ClampNplc(settings.SmuNplcIndex)], out double smuNplc))
                {
                    await command.SetSmuNplcAsync("VOLTage", false, smuNplc);
                    await command.SetSmuNplcAsync("CURRent", false, smuNplc);
                    await command.SetSmuNplcAsync("PD", false, smuNplc);
                }

                await RunInitPrestepAsync(token);

                // Each leaf must sit below a range, a category and a group node; the parent chain
                // gives the lookup keys.
                foreach (TreeNode leaf in leaves)
                {
                    // Cancellation is checked between leaves; the outer catch swallows it, so
                    // completedAll stays false.
                    token.ThrowIfCancellationRequested();
                    string kind = leaf.Text;
                    TreeNode rangeNode = leaf.Parent;
                    string range = rangeNode.Text;
                    string category = CategoryKey(rangeNode.Parent);
                    string group = rangeNode.Parent.Parent.Text;
                    string title = BuildDetailTitle(group, category, range, false);

                    // "Test" leaves go through RunTestItem and get pass or fail colouring; all
                    // other leaves run as calibration items.
                    if (kind == "Test")
                    {
                        if (!IsSupportedForModel(category, range))
                        {
                            MarkNodeSkipped(leaf);
                            Console.WriteLine("[SKIP-MODEL] " + title);
                            continue;
                        }
                        CalibrationItem testItem = GetItemForNode(group, category, range);
                        if (testItem == null)
                        {
                            MarkNodeSkipped(leaf);
                            Console.WriteLine("[SKIP] " + title);
                            continue;
                        }
                        MarkNodeRunning(leaf);
                        _runningItem = testItem;
                        _runningKey = NodeKey(group, category, range);
                        _runningIsTest = true;
                        _runStageLabel = null;
                        _stageRowIdx = -1;
                        // Once following starts it stays on for the rest of the run; it also turns
                        // on when the running key is the one shown in the detail grid.
                        _followRunning = _followRunning || _currentKey == _runningKey;
                        if (_followRunning)
                            RenderTestToGrid2(dataGridView2, testItem, group, category, range, BuildDetailTitle(group, category, range, true));
                        try
                        {
                            // Eligible items get two attempts. Each attempt clears the flag and
                            // moves the switches again, and the loop stops at the first attempt
                            // that ends without a path mismatch. pass holds the result of the last
                            // attempt that ran.
                            bool canRetry = ReconnectEligible(testItem);
                            int maxTry = canRetry ? 2 : 1;
                            bool pass = false;
                            for (int attempt = 1; attempt <= maxTry; attempt++)
                            {
                                _measPathBad = false;
                                await MoveSwitchesColdAsync(group, category, range, token);
                                pass = await RunTestItem(testItem, group, category, range, token);
                                if (!canRetry || !_measPathBad) break;
                                if (attempt < maxTry)
                                    Console.WriteLine($"[재연결] {title}: 전류 미검출 → 전체 재설정 후 재측정 (재시도 {attempt}/{maxTry - 1})");
                                else
                                    Console.WriteLine($"[재연결] {title}: {maxTry}회 재설정에도 전류 미검출 → R3 경로 하드웨어 개방으로 결론");
                            }
                            if (pass)
                            {
                                MarkNodeDone(leaf);
                                Console.WriteLine("[TEST-PASS] " + title);
                            }
                            else
                            {
                                MarkNodeError(leaf);
                                Console.WriteLine("[TEST-FAIL] " + title);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation is rethrown so it stops the whole run; any other
                            // exception only marks this leaf and the loop goes on.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            MarkNodeError(leaf);
                            Console.WriteLine("[ERROR] " + title + ": " + ex.Message);
                        }
                        continue;
                    }

                    // Unlike tests, calibration items are also skipped when IsImplemented is
                    // false.
                    if (!IsSupportedForModel(category, range))
                    {
                        MarkNodeSkipped(leaf);
                        Console.WriteLine("[SKIP-MODEL] " + title);
                        continue;
                    }
                    CalibrationItem item = GetItemForNode(group, category, range);
                    if (item == null || !item.IsImplemented)
                    {
                        MarkNodeSkipped(leaf);
                        Console.WriteLine("[SKIP] " + title);
                        continue;
                    }
                    MarkNodeRunning(leaf);
                    _runningItem = item;
                    _runningKey = NodeKey(group, category, range);
                    _runningIsTest = false;
                    _runStageLabel = null;
                    _stageRowIdx = -1;
                    _followRunning = _followRunning || _currentKey == _runningKey;
                    if (_followRunning) RenderItemToGrid2(dataGridView2, item, title, true);
                    try
                    {
                        // Same two-attempt rule as for tests; aux items run through
                        // RunAuxItemToDgv2 and the rest through RunItemToDgv2.
                        bool canRetry = ReconnectEligible(item);
                        int maxTry = canRetry ? 2 : 1;
                        for (int attempt = 1; attempt <= maxTry; attempt++)
                        {
                            _measPathBad = false;
                            await MoveSwitchesColdAsync(group, category, range, token);
                            if (item.AuxType != null) await RunAuxItemToDgv2(item, title, token);
                            else await RunItemToDgv2(item, title, token);
                            if (!canRetry || !_measPathBad) break;
                            if (attempt < maxTry)
                                Console.WriteLine($"[재연결] {title}: 전류 미검출 → 전체 재설정 후 재측정 (재시도 {attempt}/{maxTry - 1})");
                            else
                                Console.WriteLine($"[재연결] {title}: {maxTry}회 재설정에도 전류 미검출 → R3 경로 하드웨어 개방으로 결론");
                        }
                        // The leaf is marked Done whenever no exception escaped, whatever
                        // _measPathBad holds after the last attempt.
                        MarkNodeDone(leaf);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        MarkNodeError(leaf);
                        Console.WriteLine("[ERROR] " + title + ": " + ex.Message);
                    }
                }
                // Reached only when every leaf was processed without cancellation or an outer
                // exception; it controls whether the calibration date is saved.
                completedAll = true;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-leaf try, such as the sensor read, the NPLC
                // setup or the init prestep.
                MessageBox.Show("측정 중 오류 발생: " + ex.Message);
            }
            finally
            {
                // Each output-off command has its own try, so a failure on one still lets the
                // other run.
                try
                {
                    await gpib.WriteGpibAuxAsync(":OUTP OFF");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[SAFE-OFF] 2450 출력 OFF 실패: " + ex.Message);
                }
                try
                {
                    await command.SendTransmitOutputOffAsync();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[SAFE-OFF] MOTiV 출력 OFF 실패: " + ex.Message);
                }
                try
                {
                    EndTimeTextBox.Text = DateTime.Now.ToString("HH:mm:ss");
                    StopElapsedTimer();
                    var envEnd = await ReadSensorSafeAsync();
                    // The environment values are replaced only when both the start and the end
                    // readings succeeded; otherwise the earlier values stay.
                    if (envStartOk && envEnd.ok)
                    {
                        _envTemperature = (startTemp + envEnd.temp) / 2.0;
                        _envHumidity = (startHum + envEnd.hum) / 2.0;
                        _hasEnvReading = true;
                        TemperatureTextBox.Text = _envTemperature.ToString("F1");
                        HumidityTextBox.Text = _envHumidity.ToString("F1");
                        Console.WriteLine($"[ENV] 환경값(시작·끝 평균) 온도 {_envTemperature:F1}℃, 습도 {_envHumidity:F1}%");
                    }
                    ConfigManager.Instance.Save();
                    // The calibration date is saved only after a full, uncancelled run.
                    if (completedAll) await SaveCalDateTodayAsync();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[CLEANUP-ERROR] " + ex.Message);
                }
                finally
                {
                    // The field is cleared before Dispose, so nothing reads a disposed source
                    // through _calCts.
                    CancellationTokenSource cts = _calCts;
                    _calCts = null;
                    cts?.Dispose();
                    _calRunning = false;
                    _runningItem = null;
                    _runningKey = null;
                    _runStageLabel = null;
                    ApplyRunStageHighlight();
                    treeView1.ClearRunningStatuses();
                    // The snapshot form is hidden only if it still exists and is shown.
                    if (_snapshotForm != null && !_snapshotForm.IsDisposed && _snapshotForm.Visible) _snapshotForm.Hide();
                    StartButton.Enabled = true;
                    InitButton.Enabled = true;
                    SetRunButtonsUi(false);
                }
            }
        }

        /// <summary>
        /// After confirmation it clears stored results, test results and every coefficient and
        /// reading of each item, including all extra levels, and sets each status to Ready.
        /// Settings values are left alone; the change is saved, and the tree and detail view are
        /// refreshed.
        /// </summary>
        private void ClearButton_Click(object sender, EventArgs e)
        {
            DialogResult answer = MessageBox.Show(
                "저장된 모든 측정·교정 결과를 초기화합니다.\n(설정값은 유지되고 결과값만 지워집니다.)\n계속할까요?",
                "결과 초기화", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
            if (answer != DialogResult.Yes) return;

            // CalResults is cleared only when it is not null; TestSettings gets the same guard
            // below.
            settings.CalResults?.Clear();
            if (settings.TestSettings != null)
            {
                foreach (TestConfig test in settings.TestSettings.Values)
                {
                    test.Results = new List<TestPointResult>();
                    test.OverallResult = "";
                }
            }

            foreach (CalibrationItem item in _fullCalibrationList)
            {
                item.Offset = 0.0;
                item.Ratio = 0.0;
                item.Smu2 = 0.0;
                item.Smu1 = 0.0;
                item.Dmm2 = 0.0;
                item.Dmm1 = 0.0;

                item.MinusOffset = 0.0;
                item.MinusRatio = 0.0;
                item.MinusSmu2 = 0.0;
                item.MinusSmu1 = 0.0;
                item.MinusDmm2 = 0.0;
                item.MinusDmm1 = 0.0;

                item.PlusOffset = 0.0;
                item.PlusRatio = 0.0;
                item.PlusSmu2 = 0.0;
                item.PlusSmu1 = 0.0;
                item.PlusDmm2 = 0.0;
                item.PlusDmm1 = 0.0;

                foreach (PlusMinusLevel level in item.ExtraLevels)
                {
                    level.MinusOffset = 0.0;
                    level.MinusRatio = 0.0;
                    level.MinusSmu2 = 0.0;
                    level.MinusSmu1 = 0.0;
                    level.MinusDmm2 = 0.0;
                    level.MinusDmm1 = 0.0;

                    level.PlusOffset = 0.0;
                    level.PlusRatio = 0.0;
                    level.PlusSmu2 = 0.0;
                    level.PlusSmu1 = 0.0;
                    level.PlusDmm2 = 0.0;
                    level.PlusDmm1 = 0.0;
                }
                item.Status = "Ready";
            }

            ConfigManager.Instance.Save();
            ResetTreeRunColors();
            RefreshCurrentDetail();
        }

        /// <summary>
        /// Redraws the detail view by running the selection handler again for the current node;
        /// with no selection it leaves virtual mode and drops the detail state.
        /// </summary>
        void RefreshCurrentDetail()
        {
            if (treeView1.SelectedNode != null)
            {
                treeView1_AfterSelect(treeView1, new TreeViewEventArgs(treeView1.SelectedNode));
            }
            else
            {
                LeaveVirtual(dataGridView2);
                _mainVm = null;
                _currentDetailItem = null;
            }
        }

        /// <summary>
        /// Logs the check state of the whole tree and then, for each leaf to run, its model
        /// support, its item and its switch plan. A leaf with fewer than three ancestors is logged
        /// as an abnormal depth and gets no further lookup.
        /// </summary>
        void DumpRunTargets(List<TreeNode> leaves)
        {
            var sb = new StringBuilder();
            sb.AppendLine("===== [RUN] 체크 상태 덤프 (화면과 대조용) =====");
            DumpCheckStateDfs(sb, treeView1.Nodes, 0);
            sb.AppendLine($"===== [RUN] 실행 대상 {leaves.Count}건 =====");
            int no = 0;
            foreach (TreeNode leaf in leaves)
            {
                no++;
                TreeNode rangeNode = leaf.Parent;
                if (rangeNode == null || rangeNode.Parent == null || rangeNode.Parent.Parent == null)
                {
                    sb.AppendLine($"  {no,2}. ⚠ 트리 깊이 비정상: {leaf.FullPath}");
                    continue;
                }
                string kind = leaf.Text;
                string range = rangeNode.Text;
                string category = CategoryKey(rangeNode.Parent);
                string categoryText = rangeNode.Parent.Text;
                string group = rangeNode.Parent.Parent.Text;
                bool supported = IsSupportedForModel(category, range);
                // The item is looked up only for supported leaves, so unsupported ones show
                // "item=null" here, just as the run loop skips them.
                CalibrationItem item = supported ? GetItemForNode(group, category, range) : null;
                SwitchFunc[] plan = BuildSwitchPlan(group, category, range);
                string itemInfo = item == null
                    ? "item=null(→Skip)"
                    : $"{item.Category}{(item.AuxType != null ? "/" + item.AuxType : "")} probe={item.Probe} mode={item.Mode} ReadsSmu={item.ReadsSmu} impl={item.IsImplemented}";
                string switchInfo = plan == null ? "plan=null(→스위치 이동 생략)" : string.Join<SwitchFunc>(", ", plan);
                sb.AppendLine($"  {no,2}. {group} / {categoryText} [key={category}] / {range} / {kind}");
                sb.AppendLine($"       model={CurrentModel} supported={supported}  {itemInfo}");
                sb.AppendLine("       switch: " + switchInfo);
            }
            sb.Append("===== [RUN] 덤프 끝 =====");
            Logger.Line("app", Environment.NewLine + sb.ToString());
        }

        void DumpCheckStateDfs(StringBuilder sb, TreeNodeCollection nodes, int depth)
        {
            foreach (TreeNode node in nodes)
            {
                // Indents two spaces per depth and marks checked nodes with "V".
                sb.AppendLine("  " + new string(' ', depth * 2) + "[" + (node.Checked ? "V" : " ") + "] " + node.Text);
                DumpCheckStateDfs(sb, node.Nodes, depth + 1);
            }
        }

        List<TreeNode> CollectCheckedLeaves()
        {
            var result = new List<TreeNode>();
            CollectCheckedLeavesDfs(treeView1.Nodes, result);
            return result;
        }

        /// <summary>
        /// Depth-first in tree order. The init root is skipped, and an unchecked node prunes its
        /// whole subtree even when nodes below it are checked. A checked node with no children is a
        /// leaf to run.
        /// </summary>
        void CollectCheckedLeavesDfs(TreeNodeCollection nodes, List<TreeNode> result)
        {
            foreach (TreeNode node in nodes)
            {
                if (IsInitRoot(node)) continue;
                if (!node.Checked) continue;
                if (node.Nodes.Count == 0) result.Add(node);
                else CollectCheckedLeavesDfs(node.Nodes, result);
            }
        }

        /// <summary>
        /// Keeps only one range expanded during a run, collapsing the previous one if it is still
        /// attached to a tree.
        /// </summary>
        void FocusRunningRange(TreeNode rangeNode)
        {
            if (rangeNode == null) return;
            if (_expandedRunRange != rangeNode)
            {
                if (_expandedRunRange != null && _expandedRunRange.TreeView != null) _expandedRunRange.Collapse();
                _expandedRunRange = rangeNode;
            }
            rangeNode.EnsureVisible();
            rangeNode.Expand();
        }

        void MarkNodeRunning(TreeNode n)
        {
            treeView1.SetNodeStatus(n, ModernTreeView.NodeRunStatus.Running);
            FocusRunningRange(n.Parent);
            n.EnsureVisible();
            treeView1.Update();
        }

        void MarkNodeDone(TreeNode n)
        {
            treeView1.SetNodeStatus(n, ModernTreeView.NodeRunStatus.Done);
            PropagateStatusUp(n);
        }

        void MarkNodeError(TreeNode n)
        {
            treeView1.SetNodeStatus(n, ModernTreeView.NodeRunStatus.Error);
            PropagateStatusUp(n);
        }

        void MarkNodeSkipped(TreeNode n)
        {
            treeView1.SetNodeStatus(n, ModernTreeView.NodeRunStatus.Skipped);
            PropagateStatusUp(n);
        }

        void ResetTreeRunColors()
        {
            treeView1.ClearNodeStatuses();
        }

        /// <summary>
        /// Walks from the leaf's parent to the root and gives each ancestor the aggregate of all
        /// leaves under it.
        /// </summary>
        void PropagateStatusUp(TreeNode leaf)
        {
            for (TreeNode node = leaf?.Parent; node != null; node = node.Parent)
                treeView1.SetNodeStatus(node, AggregateLeafStatus(node));
        }

        /// <summary>
        /// Priority is Error, then Done, then Skipped. Example: leaves marked Done, Skipped and
        /// Error give Error; leaves that are only Running or None give None.
        /// </summary>
        ModernTreeView.NodeRunStatus AggregateLeafStatus(TreeNode node)
        {
            bool anyError = false, anyDone = false, anySkip = false;
            AggregateLeafStatusWalk(node, ref anyError, ref anyDone, ref anySkip);
            if (anyError) return ModernTreeView.NodeRunStatus.Error;
            if (anyDone) return ModernTreeView.NodeRunStatus.Done;
            if (anySkip) return ModernTreeView.NodeRunStatus.Skipped;
            return ModernTreeView.NodeRunStatus.None;
        }

        /// <summary>
        /// Only leaves count; inner nodes are never read for their own status.
        /// </summary>
        void AggregateLeafStatusWalk(TreeNode node, ref bool anyError, ref bool anyDone, ref bool anySkip)
        {
            if (node.Nodes.Count == 0)
            {
                switch (treeView1.GetNodeStatus(node))
                {
                    case ModernTreeView.NodeRunStatus.Error: anyError = true; break;
                    case ModernTreeView.NodeRunStatus.Done: anyDone = true; break;
                    case ModernTreeView.NodeRunStatus.Skipped: anySkip = true; break;
                }
            }
            else
            {
                foreach (TreeNode child in node.Nodes)
                    AggregateLeafStatusWalk(child, ref anyError, ref anyDone, ref anySkip);
            }
        }
        #endregion

        #region 계산 / 그리드 입출력

        /// <summary>
        /// Fits a line through two points. With SMU readings the ratio is (Dmm1-Dmm2)/(Smu1-Smu2)
        /// and the offset makes the line pass through (Smu2, Dmm2). Example: Smu 10 and 0 with Dmm
        /// 10.02 and 0.01 give ratio 1.001 and offset 0.01. Otherwise the targets are fitted
        /// against the DMM readings.
        /// </summary>
        void ComputeAndStore(CalibrationItem item, ItemRowMap map)
        {
            double ratio, offset;

            if (item.ReadsSmu)
            {
                // ─── (Measurement, Measurement) 패턴: 기존 수식 ───
                double denomSmu = item.Smu1 - item.Smu2;
                // Only an exact zero is rejected; on any error the method returns, leaving Ratio
                // and Offset as they were.
                if (denomSmu == 0)
                {
                    item.Status = "Error";
                    Console.WriteLine($"[ERROR] {item.DisplayName}: SMU 분모 0");
                    return;
                }
                ratio = (item.Dmm1 - item.Dmm2) / denomSmu;
                offset = item.Dmm2 - ratio * item.Smu2;
            }
            else
            {
                // ─── (Target-Target, Measurement) 패턴 ───
                if (!double.TryParse(item.TargetDac1, out double t1) ||
                    !double.TryParse(item.TargetDac2, out double t2))
                {
                    item.Status = "Error";
                    Console.WriteLine($"[ERROR] {item.DisplayName}: 목표값 파싱 실패");
                    return;
                }
                double denomDmm = item.Dmm1 - item.Dmm2;
                if (denomDmm == 0)
                {
                    item.Status = "Error";
                    Console.WriteLine($"[ERROR] {item.DisplayName}: DMM 분모 0");
                    return;
                }
                // Example: targets 10 and 0 with Dmm 9.99 and -0.01 give ratio 10/10 = 1.0 and
                // offset 0 - 1.0*(-0.01) = 0.01.
                ratio = (t1 - t2) / denomDmm;
                offset = t2 - ratio * item.Dmm2;
            }

            item.Ratio = ratio;
            item.Offset = offset;
            SetCellText(map.Ratio, ratio.ToString("F18"));
            SetCellText(map.Offset, offset.ToString("F18"));
            item.Status = "Done";
            dataGridView1.Update();
        }

        /// <summary>
        /// Copies edited grid values into the item before a run. An integer cell that does not
        /// parse keeps the item's current value, and a blank target cell keeps the existing target.
        /// </summary>
        void SyncInputsFromGrid(CalibrationItem item, ItemRowMap map)
        {
            item.SourceDelay = ParseIntCell(map.SourceDelay, item.SourceDelay);
            item.SamplingDelay = ParseIntCell(map.SamplingDelay, item.SamplingDelay);
            item.AverageCount = ParseIntCell(map.AverageCount, item.AverageCount);

            // 사용자가 그리드를 편집하면 그 값을 반영한다.
            string t1 = GetCellText(map.Target1);
            string t2 = GetCellText(map.Target2);
            if (!string.IsNullOrWhiteSpace(t1)) item.TargetDac1 = t1;
            if (!string.IsNullOrWhiteSpace(t2)) item.TargetDac2 = t2;
        }

        string GetCellText(int row)
        {
            // Rows outside the grid, such as -1 in a map, read as null; values always live in
            // column 1.
            if (row < 0 || row >= dataGridView1.Rows.Count) return null;
            return dataGridView1.Rows[row].Cells[1].Value?.ToString();
        }

        int ParseIntCell(int row, int fallback)
        {
            // Null or non-integer text returns the fallback.
            return int.TryParse(GetCellText(row), out int v) ? v : fallback;
        }

        void SetCellText(int row, string text)
        {
            // Writes to rows outside the grid are ignored, so unmapped rows need no check by the
            // caller.
            if (row < 0 || row >= dataGridView1.Rows.Count) return;
            dataGridView1.Rows[row].Cells[1].Value = text;
        }

        #endregion
    }
}
