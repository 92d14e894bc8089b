/*
 * Resets the instrument's calibration coefficients and takes the averaged readings that
 * calibration runs depend on. The two reset handlers set coefficients to Ratio=1 and Offset=0,
 * either all at once with calinit or with one write per selected node. Both share the
 * _calRunning/_initRunning guard and can follow up with an EEPROM save. The readers sample a GPIB
 * DMM, chosen by settings.Device or the 6517 on the low-current path; some also read the SMU over
 * TCP, and each returns plain means. RunCalibrationItem drives two DAC points per item, settles,
 * calls MeasurePoint for each point and finishes with ComputeAndStore.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Reflection;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Forms;

namespace SMU_Auto_Cailbration
{
    public partial class Main : Form
    {
        // 전체 Init: calinit 한 번으로 모든 Ratio/Offset을 identity로 되돌리고, 체크 시 EEPROM에 저장.
        private async void InitButton_Click(object sender, EventArgs e)
        {
            // Both flags are checked, so a reset cannot start while a calibration run or another
            // reset is in progress. The click is then ignored silently.
            if (_calRunning || _initRunning) return;
            DialogResult r = MessageBox.Show(
                "장비의 모든 교정계수가 초기화(Ratio=1, Offset=0)됩니다. 계속할까요?",
                "Init 확인", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (r != DialogResult.Yes) return;

            bool ok = false;
            // _initRunning is set before the first await, so a second click that arrives during
            // the awaits hits the guard above. The finally block clears it whether the reset
            // succeeds or fails.
            _initRunning = true;
            SetInitRunningUi(true);
            try
            {
                Console.WriteLine("[Init] calinit 전송 (전체 Ratio/Offset → identity)");
                // If calinit throws, control jumps to the catch and the save below is never sent,
                // so the EEPROM is written only after a successful reset.
                await command.SendCalInitAsync();
                // When the checkbox does not exist, no save is sent and the reset still completes.
                if (InitEEPROMCheckBox != null && InitEEPROMCheckBox.Checked)
                {
                    Console.WriteLine("[Init] EEPROM 저장(save)");
                    await command.SendCalCommandAsync("save");
                }
                Console.WriteLine("[Init] 초기화 완료");
                ok = true;
            }
            catch (Exception ex)
            {
                // Failures are only logged to the console; ok stays false, so no completion box is
                // shown.
                Console.WriteLine("[Init] 실패: " + ex.Message);
            }
            finally
            {
                _initRunning = false;
                SetInitRunningUi(false);
            }
            if (ok) MessageBox.Show("교정계수 초기화 완료.");
        }

        // 선택 Init: 체크된 항목만 identity(Ratio=1, Offset=0) 명령을 개별 전송 + 선택적 save.
        private async void SelectInitButton_Click(object sender, EventArgs e)
        {
            if (_calRunning || _initRunning) return;

            List<InitTarget> targets;
            bool saveEeprom;
            string checkDump;
            // The targets, the save option and the check-state text are copied out inside the
            // using block, before the dialog is disposed. A cancelled dialog ends the handler with
            // nothing sent.
            using (InitSelectForm form = new InitSelectForm())
            {
                if (form.ShowDialog(this) != DialogResult.OK) return;
                targets = form.SelectedTargets;
                saveEeprom = form.SaveEeprom;
                checkDump = form.DumpCheckState();
            }
            // An empty selection returns without a confirmation prompt or any log.
            if (targets.Count == 0) return;

            // The dump is logged before the confirmation, so it is written even if the user then
            // answers No.
            DumpInitTargets(checkDump, targets);

            DialogResult r = MessageBox.Show(
                $"선택한 {targets.Count}개 항목의 교정계수가 초기화(Ratio=1, Offset=0)됩니다. 계속할까요?",
                "선택 Init 확인", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (r != DialogResult.Yes) return;

            int sent = 0, skipped = 0, failed = 0;
            _initRunning = true;
            SetInitRunningUi(true);
            // The finally block restores the UI whatever happens; a failed save is counted below.
            try
            {
                // Targets are handled one at a time. A null command counts as skipped, a throwing
                // send counts as failed, and the loop moves on either way. Example: 5 targets,
                // where one has no mapping and one send throws, give sent 3, skipped 1, failed 1.
                foreach (InitTarget t in targets)
                {
                    string cmd = BuildIdentityCalCommand(t);
                    if (cmd == null)
                    {
                        skipped++;
                        Console.WriteLine($"[SelectInit] 매핑 없음/미지원 — 생략: {t}");
                        continue;
                    }
                    try
                    {
                        Console.WriteLine($"[SelectInit] 전송: {cmd}   ({t})");
                        await command.SendCalCommandAsync(cmd);
                        sent++;
                    }
                    catch (Exception ex)
                    {
                        failed++;
                        Console.WriteLine($"[SelectInit] 실패: {t} — {ex.Message}");
                    }
                }
                // The save is sent only when at least one write went through. If every target was
                // skipped or failed, the EEPROM is left untouched even when the option was
                // checked.
                if (sent > 0 && saveEeprom)
                {
                    Console.WriteLine("[SelectInit] EEPROM 저장(save)");
                    // A failed save counts as one failure in the summary instead of escaping this
                    // async void handler.
                    try
                    {
                        await command.SendCalCommandAsync("save");
                    }
                    catch (Exception ex)
                    {
                        failed++;
                        Console.WriteLine("[SelectInit] EEPROM 저장 실패: " + ex.Message);
                    }
                }
            }
            finally
            {
                _initRunning = false;
                SetInitRunningUi(false);
            }
            // The summary is shown whether or not anything failed. A failed save adds one to
            // failed, so the three counts can total one more than the target count: 3 targets all
            // sent plus a failed save give 3 / 0 / 1.
            Console.WriteLine($"[SelectInit] 완료 — 전송 {sent} / 생략 {skipped} / 실패 {failed}");
            MessageBox.Show($"선택 Init 완료.\n전송 {sent}건 / 생략 {skipped}건 / 실패 {failed}건");
        }

        /// <summary>
        /// 폼에서 고른 InitTarget들을 화면과 1:1 대조할 수 있게 덤프한다.
        /// checkDump는 폼이 닫히기 전에 캡처된 문자열.
        /// </summary>
        private void DumpInitTargets(string checkDump, List<InitTarget> targets)
        {
            // The report has three parts: the form's check-state text, one two-line entry per
            // target, and an end marker. It goes out as a single Logger.Line call on the "app"
            // channel, after a newline so it starts on its own line.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("===== [SelectInit] 체크 상태 덤프 (화면과 대조용) =====");
            sb.Append(checkDump);
            sb.AppendLine($"===== [SelectInit] 전송 대상 {targets.Count}건 =====");
            int n = 0;
            foreach (InitTarget t in targets)
            {
                n++;
                // Support and the command come from the same calls the send loop makes. As long as
                // the model and grid items do not change in between, a target shown here with the
                // fallback text is one the loop counts as skipped.
                bool supported = IsSupportedForModel(t.Category, t.Range);
                string cmd = BuildIdentityCalCommand(t);
                // {n,2} right-aligns the index in two characters, so entries 1 to 99 line up.
                sb.AppendLine($"  {n,2}. {t.Group} / {t.Category} / {t.Range} / {t.Part}   model={CurrentModel} supported={supported}");
                sb.AppendLine($"       cmd: {cmd ?? "매핑 없음 (→생략)"}");
            }
            sb.Append("===== [SelectInit] 덤프 끝 =====");
            Logger.Line("app", Environment.NewLine + sb.ToString());
        }

        /// <summary>
        /// 선택된 노드(InitTarget)에 대한 교정계수 초기화(identity: Ratio=1, Offset=0) 명령.
        /// Base → Ratio=1, Offset=0 항목으로 BuildWriteCalCommand.
        /// ±/Ref → PlusMinus{Minus|Plus|Reference}Cmd + &lt;digits&gt; + " &lt;idx&gt; ..." .
        /// 생략(null) 조건: 모델 미지원 항목 / 노드 없음 / ±·Ref인데 UsesPlusMinusExtension==false.
        /// </summary>
        private string BuildIdentityCalCommand(InitTarget t)
        {
            // Returns null, meaning skip, when the model does not support this category and range,
            // or when no grid item exists for the node. Both checks come before any command is
            // built.
            if (!IsSupportedForModel(t.Category, t.Range)) return null;
            CalibrationItem node = GetItemForNode(t.Group, t.Category, t.Range);
            if (node == null) return null;

            // A null or empty Part is treated as the Base node.
            string part = string.IsNullOrEmpty(t.Part) ? "Base" : t.Part;

            // A Base node reuses BuildWriteCalCommand with a new item. It copies the node's
            // RangeName, Category and AuxType, sets Ratio 1 and Offset 0, and leaves the node
            // itself unchanged.
            if (part == "Base")
            {
                // Base = identity 항목 write.
                CalibrationItem identityItem = new CalibrationItem
                {
                    RangeName = node.RangeName,
                    Category = node.Category,
                    AuxType = node.AuxType,
                    Ratio = 1,
                    Offset = 0
                };
                return BuildWriteCalCommand(identityItem);
            }

            // ±/Ref 부분노드 — UsesPlusMinusExtension 항목에만.
            if (!node.UsesPlusMinusExtension) return null;

            // The range index is written in uppercase hexadecimal; an index of 10 becomes "A".
            string rangeIdx = WriteCalRangeIndex(node).ToString("X");
            // part 끝의 연속 숫자
            string digits = new string(part.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            // digits holds the run of digits at the end of part, and partKind holds the text
            // before it. "Minus3" gives digits "3" and partKind "Minus", while "Reference" gives
            // empty digits. A part made only of digits leaves partKind empty, which falls to the
            // default and returns null.
            string partKind = part.Substring(0, part.Length - digits.Length);   // Minus/Plus/Reference

            // Minus and Plus put "1 0" after the range index, and Reference puts "0 0". Example:
            // part "Plus2" with range index 11 yields PlusMinusPlusCmd followed by "2 B 1 0".
            switch (partKind)
            {
                case "Minus":     return node.PlusMinusMinusCmd + digits + " " + rangeIdx + " 1 0";
                case "Plus":      return node.PlusMinusPlusCmd  + digits + " " + rangeIdx + " 1 0";
                case "Reference": return node.PlusMinusRefCmd   + digits + " " + rangeIdx + " 0 0";
                default:          return null;
            }
        }

        /// <summary>
        /// Source/Measure 그룹의 CC 200pA/2nA 노드 — ± 및 Ref 교정계수 확장 노드.
        /// </summary>
        public static bool IsPlusMinusExtensionNode(string group, string cat, string range)
            => (group == "Source" || group == "Measure")
               && cat == "CC" && (range == "200pA" || range == "2nA");

        /// <summary>
        /// Changes the Init button's look and enables or disables Init, Select Init and Start
        /// together. UseVisualStyleBackColor is switched off first, because a visual-style button
        /// ignores BackColor, and switched back on when the system color returns. Refresh repaints
        /// the button at once instead of waiting for the next paint message.
        /// </summary>
        private void SetInitRunningUi(bool running)
        {
            if (running)
            {
                InitButton.UseVisualStyleBackColor = false;
                InitButton.BackColor = NodeRunningColor;
                InitButton.Text = "Init 중...";
            }
            else
            {
                InitButton.BackColor = System.Drawing.SystemColors.Control;
                InitButton.UseVisualStyleBackColor = true;
                InitButton.Text = InitRootText;
            }
            InitButton.Enabled = !running;
            SelectInitButton.Enabled = !running;
            StartButton.Enabled = !running;
            InitButton.Refresh();
        }

        /// <summary>
        /// Only swaps icons. While running, the colored play and plain stop icons are shown;
        /// otherwise the plain play and colored stop icons are shown.
        /// </summary>
        private void SetRunButtonsUi(bool running)
        {
            StartButton.ColorIcon = running ? Properties.Resources._01play_Color : Properties.Resources._01play;
            StopButton.ColorIcon = running ? Properties.Resources._03stop : Properties.Resources._03stop_Color;
        }

        /// <summary>
        /// Scans column 0 from the top, treating an empty cell as "". Rows count only after the row
        /// whose text equals sectionTitle. Passing the title as rowLabel returns the header row
        /// itself. Returns -1 when the section is absent, or when the label does not appear before
        /// the next "---" row.
        /// </summary>
        private int FindRowIndex(DataGridView dgv, string sectionTitle, string rowLabel)
        {
            bool inSection = false;
            for (int i = 0; i < dgv.RowCount; i++)
            {
                string cell = dgv.Rows[i].Cells[0].Value?.ToString() ?? "";
                if (cell == sectionTitle)
                {
                    inSection = true;
                    if (rowLabel == sectionTitle) return i;
                    continue;
                }
                // This test runs after the title test, so the section's own header, which also
                // starts with "---", does not end the search; only a later header does.
                if (inSection && cell.StartsWith("---")) break;
                if (inSection && cell == rowLabel) return i;
            }
            return -1;
        }

        // DMM 값을 DMM TextBox에 표시
        private void UpdateDmmDisplay(string device, bool isCurrent, string raw)
        {
            // A call from another thread is re-queued to the UI thread with BeginInvoke, which
            // returns without waiting. The re-queued call then takes the direct path below.
            if (groupBox3.InvokeRequired)
            {
                groupBox3.BeginInvoke(new MethodInvoker(() => UpdateDmmDisplay(device, isCurrent, raw)));
                return;
            }
            DMMTextBox.Text = raw;
            label1.Text = isCurrent ? "Current(A)" : "Voltage(V)";
            groupBox3.Text = device;
        }

        /// <summary>
        /// Returns "3458" or "2000" when the device name contains those digits, ignoring case.
        /// Otherwise it returns the device string itself, or "DMM" when that is null or empty.
        /// </summary>
        private string HighDmmName()
        {
            string d = settings.Device ?? "";
            if (d.IndexOf("3458", StringComparison.OrdinalIgnoreCase) >= 0) return "3458";
            if (d.IndexOf("2000", StringComparison.OrdinalIgnoreCase) >= 0) return "2000";
            return string.IsNullOrEmpty(d) ? "DMM" : d;
        }

        /// <summary>
        /// Configures the DMM once, then for each sample waits delay ms, reads the DMM over GPIB
        /// and the SMU voltage over TCP, and returns (dmm mean, smu mean). Device matching here is
        /// exact string equality, unlike HighDmmName's substring test. For any other device string
        /// no setup or query is sent, and no DMM value is collected.
        /// </summary>
        public async Task<(double, double)> GetAverageReadingAsync(int count, int delay, CancellationToken token = default)
        {
            List<double> dmmValues = new List<double>();
            List<double> smuValues = new List<double>();

            if (settings.Device == "keithley 2000")
            {
                await gpib.WriteGpibAsync("*CLS");
                await gpib.WriteGpibAsync(":INIT:CONT OFF");
                await gpib.WriteGpibAsync(":SENS:FUNC 'VOLT:DC'");
                await gpib.WriteGpibAsync(":SENS:VOLT:DC:RANG:AUTO ON");
            }
            else if (settings.Device == "keysight 3458A")
            {
                await gpib.WriteGpibAsync("FUNC DCV, -1");
            }
            for (int i = 0; i < count; i++)
            {
                // Cancellation is checked before every sample, and the delay also ends early with
                // an exception when the token is cancelled.
                token.ThrowIfCancellationRequested();
                await Task.Delay(delay, token);

                string gpibRes = "";
                if (settings.Device == "keithley 2000")
                {
                    gpibRes = await gpib.QueryGpibAsync(":READ?");
                }
                else if (settings.Device == "keysight 3458A")
                {
                    gpibRes = await gpib.QueryGpibAsync("TARM SGL");
                }

                // An empty or unparsable reply is left out of the average but still displayed, and
                // it is logged with dVal as 0. Parsing uses the invariant culture, so a period is
                // always the decimal separator.
                if (double.TryParse(gpibRes, NumberStyles.Float, CultureInfo.InvariantCulture, out double dVal)) dmmValues.Add(dVal);
                UpdateDmmDisplay(HighDmmName(), false, gpibRes); // High DMM (2000/3458) 표시창

                // TCP 읽기
                double tVal = await command.GetVoltageAsync();
                smuValues.Add(tVal);

                Console.WriteLine($"[측정 {i + 1}/{count}] DMM: {dVal}, TCP: {tVal}");
            }

            // An empty list averages to 0 instead of throwing, so count 0 returns (0, 0). Because
            // SMU readings are always added, the two lists can differ in length. Example: DMM
            // replies 1.0, unparsable, 1.2 with SMU 0.9, 1.0, 1.1 give (1.1, 1.0).
            double dmmAvg = dmmValues.Count > 0 ? dmmValues.Average() : 0;
            double smuAvg = smuValues.Count > 0 ? smuValues.Average() : 0;
            return (dmmAvg, smuAvg);
        }
        // DMM에서만 가져오기
        public async Task<double> GetAverageReadingDMMAsync(int count, int delay, CancellationToken token = default)
        {
            // Uses the same DMM setup and sampling loop as GetAverageReadingAsync but skips the
            // SMU read. It returns only the DMM mean, which is 0 when no reply parsed.
            List<double> dmmValues = new List<double>();

            if (settings.Device == "keithley 2000")
            {
                await gpib.WriteGpibAsync("*CLS");
                await gpib.WriteGpibAsync(":INIT:CONT OFF");
                await gpib.WriteGpibAsync(":SENS:FUNC 'VOLT:DC'");
                await gpib.WriteGpibAsync(":SENS:VOLT:DC:RANG:AUTO ON");
            }
            else if (settings.Device == "keysight 3458A")
            {
                await gpib.WriteGpibAsync("FUNC DCV, -1");
            }
            for (int i = 0; i < count; i++)
            {
                token.ThrowIfCancellationRequested();
                await Task.Delay(delay, token);

                string gpibRes = "";
                if (settings.Device == "keithley 2000")
                {
                    gpibRes = await gpib.QueryGpibAsync(":READ?");
                }
                else if (settings.Device == "keysight 3458A")
                {
                    gpibRes = await gpib.QueryGpibAsync("TARM SGL");
                }
                if (double.TryParse(gpibRes, NumberStyles.Float, CultureInfo.InvariantCulture, out double dVal)) dmmValues.Add(dVal);
                UpdateDmmDisplay(HighDmmName(), false, gpibRes);
                Console.WriteLine($"[측정 {i + 1}/{count}] DMM: {dVal}");
            }

            double dmmAvg = dmmValues.Count > 0 ? dmmValues.Average() : 0;

            return dmmAvg;
        }

        public async Task<(double, double)> GetAverageReadingCurrentAsync(int count, int delay, CancellationToken token = default)
        {
            // Current counterpart of GetAverageReadingAsync. The DMM is set to DC current, the
            // display is labelled as current, and the SMU side reads GetCurrentAsync.
            List<double> dmmValues = new List<double>();
            List<double> smuValues = new List<double>();

            if (settings.Device == "keithley 2000")
            {
                await gpib.WriteGpibAsync("*CLS");
                await gpib.WriteGpibAsync(":INIT:CONT OFF");
                await gpib.WriteGpibAsync(":SENS:FUNC 'CURR:DC'");
                await gpib.WriteGpibAsync(":SENS:CURR:DC:RANG:AUTO ON");
            }
            else if (settings.Device == "keysight 3458A")
            {
                await gpib.WriteGpibAsync("FUNC DCI, -1");
            }
            for (int i = 0; i < count; i++)
            {
                token.ThrowIfCancellationRequested();
                await Task.Delay(delay, token);

                string gpibRes = "";
                if (settings.Device == "keithley 2000")
                {
                    gpibRes = await gpib.QueryGpibAsync(":READ?");
                }
                else if (settings.Device == "keysight 3458A")
                {
                    gpibRes = await gpib.QueryGpibAsync("TARM SGL");
                }

                if (double.TryParse(gpibRes, NumberStyles.Float, CultureInfo.InvariantCulture, out double dVal)) dmmValues.Add(dVal);
                UpdateDmmDisplay(HighDmmName(), true, gpibRes);

                // TCP 읽기
                double tVal = await command.GetCurrentAsync();
                smuValues.Add(tVal);

                Console.WriteLine($"[측정 {i + 1}/{count}] DMM: {dVal}, TCP: {tVal}");
            }

            double dmmAvg = dmmValues.Count > 0 ? dmmValues.Average() : 0;
            double smuAvg = smuValues.Count > 0 ? smuValues.Average() : 0;
            return (dmmAvg, smuAvg);
        }

        // DMM에서만 가져오기
        public async Task<double> GetAverageReadingDMMCurrentAsync(int count, int delay, CancellationToken token = default)
        {
            // DMM-only current reader. It matches GetAverageReadingDMMAsync except for the DC
            // current setup and the current label on the display.
            List<double> dmmValues = new List<double>();

            if (settings.Device == "keithley 2000")
            {
                await gpib.WriteGpibAsync("*CLS");
                await gpib.WriteGpibAsync(":INIT:CONT OFF");
                await gpib.WriteGpibAsync(":SENS:FUNC 'CURR:DC'");
                await gpib.WriteGpibAsync(":SENS:CURR:DC:RANG:AUTO ON");
            }
            else if (settings.Device == "keysight 3458A")
            {
                await gpib.WriteGpibAsync("FUNC DCI, -1");
            }
            for (int i = 0; i < count; i++)
            {
                token.ThrowIfCancellationRequested();
                await Task.Delay(delay, token);

                string gpibRes = "";
                if (settings.Device == "keithley 2000")
                {
                    gpibRes = await gpib.QueryGpibAsync(":READ?");
                }
                else if (settings.Device == "keysight 3458A")
                {
                    gpibRes = await gpib.QueryGpibAsync("TARM SGL");
                }
                if (double.TryParse(gpibRes, NumberStyles.Float, CultureInfo.InvariantCulture, out double dVal)) dmmValues.Add(dVal);
                UpdateDmmDisplay(HighDmmName(), true, gpibRes);
                Console.WriteLine($"[측정 {i + 1}/{count}] DMM: {dVal}");
            }

            double dmmAvg = dmmValues.Count > 0 ? dmmValues.Average() : 0;

            return dmmAvg;
        }

        // ---- Low-current 측정 경로 (6517) --------------------------------------
        // 저전류 측정 항목이면 6517 필터/레인지/제로체크를 항목 설정대로 맞춘다.
        private async Task ApplyLowCurrentSetupAsync(CalibrationItem item)
        {
            // Acts only on main (non-aux) items that measure current on a range IsHighCurrent does
            // not accept. Anything else returns without touching the 6517.
            if (item == null || item.AuxType != null) return;
            if (!item.MeasuresCurrent) return;
            if (IsHighCurrent(item.RangeName)) return;

            // Damping is on only when settings.HighAccuracy6517 exists and holds true for this
            // range name. A missing map or a missing key both mean off.
            bool hi = settings.HighAccuracy6517 != null
                      && settings.HighAccuracy6517.TryGetValue(item.RangeName, out bool b) && b;
            await gpib.WriteGpibCurrentAsync(hi ? ":SENS:CURR:DAMP ON" : ":SENS:CURR:DAMP OFF");

            // Commands go out in a fixed order: damping, then the average and median filters, then
            // the range, and finally zero check off.
            string avgFilter = CurrentDmmAverageFilter(item);
            string medFilter = CurrentDmmMedianFilter(item);
            await ApplyDmmAverageFilterAsync(avgFilter);
            await ApplyDmmMedianFilterAsync(medFilter);

            double rangeAmps = LowCurrentRangeToAmps(item.RangeName);
            // Auto range takes precedence over a fixed range. Otherwise the fixed range is 1.2
            // times the nominal value, written in exponent form with up to three decimals: 200pA
            // gives 2.4E-10 and 1uA gives 1.2E-6. For a name LowCurrentRangeToAmps does not know,
            // it returns 0 and no range command is sent.
            if (settings.Use6517AutoRange)
            {
                await gpib.WriteGpibCurrentAsync("SENS:CURR:RANG:AUTO ON");
                Console.WriteLine("[6517 Range] " + item.RangeName + " → AUTO ON (groupBox13 AutoON)");
            }
            else if (rangeAmps > 0)
            {
                string ir = (rangeAmps * 1.2).ToString("0.###E+0", CultureInfo.InvariantCulture);
                await gpib.WriteGpibCurrentAsync("SENS:CURR:RANG:AUTO OFF");
                await gpib.WriteGpibCurrentAsync("SENS:CURR:RANG " + ir);
                Console.WriteLine("[6517 Range] " + item.RangeName + " → 고정 SENS:CURR:RANG " + ir + " (nominal×1.2, groupBox13 AutoOFF)");
            }

            await gpib.WriteGpibCurrentAsync(":SYST:ZCH OFF");
            Console.WriteLine("[6517 필터] " + item.RangeName + " → DAMP " + (hi ? "ON" : "OFF")
                              + ", Average '" + avgFilter + "', Median '" + medFilter + "'");
        }

        // "None"/빈값 → 끔, 그 외 "Repeat N" / "Moving N" 형식
        private async Task ApplyDmmAverageFilterAsync(string choice)
        {
            // Type and count are sent before STAT ON, so the filter is switched on with the new
            // settings already in place.
            if (string.IsNullOrWhiteSpace(choice) || choice == "None")
            {
                await gpib.WriteGpibCurrentAsync(":SENS:CURR:AVER:STAT OFF");
                return;
            }
            // A first word other than "Repeat" selects the moving filter, and the count is always
            // the last word. Example: "Repeat 10" sends TCON REP and COUN 10, while "Moving 5"
            // sends MOV and 5.
            string[] p = choice.Split(' ');
            string tcon = p[0] == "Repeat" ? "REP" : "MOV";
            string coun = p[p.Length - 1];
            await gpib.WriteGpibCurrentAsync(":SENS:CURR:AVER:TCON " + tcon);
            await gpib.WriteGpibCurrentAsync(":SENS:CURR:AVER:COUN " + coun);
            await gpib.WriteGpibCurrentAsync(":SENS:CURR:AVER:STAT ON");
        }

        // "None"/빈값 → 끔, 그 외 마지막 단어 = rank
        private async Task ApplyDmmMedianFilterAsync(string choice)
        {
            if (string.IsNullOrWhiteSpace(choice) || choice == "None")
            {
                await gpib.WriteGpibCurrentAsync(":SENS:CURR:MED:STAT OFF");
                return;
            }
            // The rank is the last space-separated word, passed on as text; a choice ending in "3"
            // sends RANK 3 before STAT ON.
            string[] p = choice.Split(' ');
            string rank = p[p.Length - 1];
            await gpib.WriteGpibCurrentAsync(":SENS:CURR:MED:RANK " + rank);
            await gpib.WriteGpibCurrentAsync(":SENS:CURR:MED:STAT ON");
        }

        // 항목의 NPLC(파싱 실패 시 1)를 VOLTage/CURRent/PD 전부에 적용
        private async Task ApplyMotivNplcAsync(CalibrationItem item)
        {
            // Only items that IsMotivMeasureItem accepts are changed. The NPLC text is parsed with
            // NumberStyles.Any and the invariant culture, and a parse failure falls back to 1. The
            // same value is applied to voltage, current and PD in turn.
            if (!IsMotivMeasureItem(item)) return;
            double nplc = double.TryParse(GetItemNplc(item), NumberStyles.Any, CultureInfo.InvariantCulture, out double n) ? n : 1;
            await command.SetSmuNplcAsync("VOLTage", false, nplc);
            await command.SetSmuNplcAsync("CURRent", false, nplc);
            await command.SetSmuNplcAsync("PD", false, nplc);
            Console.WriteLine($"[MOTiV NPLC] {item.RangeName} / {item.Category} → NPLC {nplc} (전역 콤보 덮어씀)");
        }

        /// <summary>
        /// Maps a range name to its nominal full scale in amperes; for example "100nA" maps to
        /// 1e-7. Names not listed return 0, which ApplyLowCurrentSetupAsync uses to skip the fixed
        /// range.
        /// </summary>
        private static double LowCurrentRangeToAmps(string rangeName)
        {
            switch (rangeName)
            {
                case "200pA": return 2e-10;
                case "2nA":   return 2e-9;
                case "20nA":  return 2e-8;
                case "100nA": return 1e-7;
                case "1uA":   return 1e-6;
                case "10uA":  return 1e-5;
                case "100uA": return 1e-4;
                case "1mA":   return 1e-3;
                default:      return 0;
            }
        }

        // 저전류 항목은 정착 시간 동안 6517 READ를 반복(값은 버림), 그 외에는 단순 대기
        private async Task SettleLowCurrentOrDelayAsync(CalibrationItem item, int durationMs, CancellationToken token)
        {
            // Uses the same low-current test as ApplyLowCurrentSetupAsync. Every other item simply
            // waits durationMs, and the wait can be cancelled.
            bool isLow = item != null && item.AuxType == null && item.MeasuresCurrent && !IsHighCurrent(item.RangeName);
            if (!isLow)
            {
                await Task.Delay(durationMs, token);
                return;
            }

            Stopwatch sw = Stopwatch.StartNew();
            int n = 0;
            // Elapsed time is checked only before each READ, so the loop can overrun durationMs by
            // up to one reading's time. With durationMs 0 or less, no READ is sent.
            while (sw.ElapsedMilliseconds < durationMs)
            {
                token.ThrowIfCancellationRequested();
                string warm = await gpib.QueryGpibCurrentAsync("READ?");
                // An empty reply ends the reads: the rest of the period is waited out and the
                // method returns. Example: with durationMs 2000 and an empty reply at 150 ms, it
                // waits another 1850 ms.
                if (string.IsNullOrEmpty(warm))
                {
                    int remain = durationMs - (int)sw.ElapsedMilliseconds;
                    if (remain > 0) await Task.Delay(remain, token);
                    Console.WriteLine($"[정착] 6517 미연결/무응답 → 예열 READ 생략, {durationMs}ms 대기 후 진행");
                    return;
                }
                n++;
                Console.WriteLine($"[정착 READ #{n} @ {sw.ElapsedMilliseconds}ms/{durationMs}ms] 6517(버림): {warm}");
            }
            Console.WriteLine($"[정착 완료] 6517 예열 READ {n}회 ({sw.ElapsedMilliseconds}ms 경과) → 본 측정 시작");
        }

        public async Task<(double, double)> GetAverageReadingLowCurrentAsync(int count, int delay, CancellationToken token = default)
        {
            // Sends no setup of its own, so the 6517's filters, range and zero check are whatever
            // was last applied, for example by ApplyLowCurrentSetupAsync. Each sample waits delay
            // ms, reads the 6517 and then the SMU current. Each mean falls back to 0 when its list
            // is empty.
            List<double> dmmValues = new List<double>();
            List<double> smuValues = new List<double>();

            for (int i = 0; i < count; i++)
            {
                token.ThrowIfCancellationRequested();
                await Task.Delay(delay, token);

                // 6517 DMM 측정
                string gpibRes = await gpib.QueryGpibCurrentAsync("READ?");

                if (double.TryParse(gpibRes, NumberStyles.Float, CultureInfo.InvariantCulture, out double dVal)) dmmValues.Add(dVal);
                UpdateDmmDisplay("6517", true, gpibRes);

                // SMU(TCP) 전류 동시 측정
                double tVal = await command.GetCurrentAsync();
                smuValues.Add(tVal);

                Console.WriteLine($"[측정 {i + 1}/{count}] 6517 DMM: {dVal}, TCP: {tVal}");
            }

            double dmmAvg = dmmValues.Count > 0 ? dmmValues.Average() : 0;
            double smuAvg = smuValues.Count > 0 ? smuValues.Average() : 0;
            return (dmmAvg, smuAvg);
        }

        // DMM only Average
        public async Task<double> GetAverageReadingDMMLowCurrentAsync(int count, int delay, CancellationToken token = default)
        {
            // DMM-only form of the low-current reader; unparsable replies are shown and logged but
            // not averaged.
            List<double> dmmValues = new List<double>();

            for (int i = 0; i < count; i++)
            {
                token.ThrowIfCancellationRequested();
                await Task.Delay(delay, token);

                string resText = await gpib.QueryGpibCurrentAsync("READ?");

                if (double.TryParse(resText, NumberStyles.Float, CultureInfo.InvariantCulture, out double dVal)) dmmValues.Add(dVal);
                UpdateDmmDisplay("6517", true, resText);

                Console.WriteLine($"[측정 {i + 1}/{count}] 6517 DMM: {dVal}");
            }

            double dmmAvg = dmmValues.Count > 0 ? dmmValues.Average() : 0;
            return dmmAvg;
        }

        private async Task SetupCalibrationMode(string range)
        {
            // Sends only the output-switch command; range is used only in the log line.
            await command.SendTransmitOutputSwitchAsync();
            Console.WriteLine("[SETUP] " + range + " Calibration 모드 설정 완료");
        }

        public async Task RunCvSourceCalibration(DataGridView dgv, string rangeName, string probe)
        {
            // The header text must match a grid cell exactly; probe "4probe" with range "10V"
            // gives "--- CV Source (4probe) 10V Range ---". If no cell matches, the method returns
            // before sending anything.
            string sectionTitle = "--- CV Source (" + probe + ") " + rangeName + " Range ---";
            int sectionHeaderIdx = FindRowIndex(dgv, sectionTitle, sectionTitle);
            if (sectionHeaderIdx == -1) return;

            dgv.FirstDisplayedScrollingRowIndex = sectionHeaderIdx;
            dgv.ClearSelection();
            dgv.Rows[sectionHeaderIdx].Selected = true;

            // Each label is looked up inside this section only, so rows with the same label in
            // other sections are not picked up.
            int stabledelayIdx = FindRowIndex(dgv, sectionTitle, "Delay");
            int delayIdx = FindRowIndex(dgv, sectionTitle, "Sampling Delay");
            int countIdx = FindRowIndex(dgv, sectionTitle, "Average Count");
            int dac1Idx = FindRowIndex(dgv, sectionTitle, "DAC Source 1");
            int dmm1Row = FindRowIndex(dgv, sectionTitle, "DMM 1");
            int dac2Idx = FindRowIndex(dgv, sectionTitle, "DAC Source 2");
            int dmm2Row = FindRowIndex(dgv, sectionTitle, "DMM 2");
            int ratioIdx = FindRowIndex(dgv, sectionTitle, "Ratio");
            int offsetIdx = FindRowIndex(dgv, sectionTitle, "Offset");

            // Empty or unparsable cells fall back to OutputOffSettleMs for the settle delay, 100
            // ms between samples and 10 samples.
            int stabledelay = int.TryParse(dgv.Rows[stabledelayIdx].Cells[1].Value?.ToString(), out int sd) ? sd : OutputOffSettleMs;
            int delay = int.TryParse(dgv.Rows[delayIdx].Cells[1].Value?.ToString(), out int d) ? d : 100;
            int count = int.TryParse(dgv.Rows[countIdx].Cells[1].Value?.ToString(), out int c) ? c : 10;

            // 1번째 포인트
            string targetDac1 = dgv.Rows[dac1Idx].Cells[1].Value?.ToString() ?? "0";
            state.TargetVoltage = targetDac1;
            await command.SendTransmitCCCVAsync();
            await command.SendTransmitVoltageRangeAsync(rangeName, false);
            // The current range sent with the voltage source is 1mA for "4probe" and 100mA for any
            // other probe text.
            await command.SendTransmitCurrentAutoRangeAsync(Command.CurrentRangeIndexOf(probe == "4probe" ? "1mA" : "100mA"), false);
            await command.SendTransmitDacOutputAmplAsync();
            // The settle delay comes only before the first point; the second point is measured
            // right after its DAC update.
            await Task.Delay(stabledelay);

            double measurement1 = await GetAverageReadingDMMAsync(count, delay);
            dataGridView1.Rows[dmm1Row].Cells[1].Value = measurement1.ToString("F18");
            dataGridView1.Update();

            // 2번째 포인트
            string targetDac2 = dataGridView1.Rows[dac2Idx].Cells[1].Value?.ToString() ?? "0";
            state.TargetVoltage = targetDac2;
            await command.SendTransmitDacOutputAmplAsync();

            double measurement2 = await GetAverageReadingDMMAsync(count, delay);
            dataGridView1.Rows[dmm2Row].Cells[1].Value = measurement2.ToString("F18");
            dataGridView1.Update();

            // Ratio / Offset 계산
            double slope = (double.Parse(targetDac1) - double.Parse(targetDac2)) / (measurement1 - measurement2);
            dataGridView1.Rows[ratioIdx].Cells[1].Value = slope.ToString("F18");
            double offset = double.Parse(targetDac2) - slope * measurement2;
            dataGridView1.Rows[offsetIdx].Cells[1].Value = offset.ToString("F18");
            dataGridView1.Update();

            await Task.Delay(1000);
            Console.WriteLine("[DONE] " + rangeName + " 측정이 완료되었습니다.");
        }

        public async Task RunCalibrationItem(CalibrationItem item, CancellationToken token = default)
        {
            // An item with no grid mapping is skipped without a status change, and an
            // unimplemented item is marked Skip. Both return before any command is sent.
            if (!_rowMap.TryGetValue(item, out ItemRowMap map))
            {
                Console.WriteLine("[SKIP] 그리드에 없는 항목: " + item.DisplayName);
                return;
            }
            if (!item.IsImplemented)
            {
                item.Status = "Skip";
                Console.WriteLine("[SKIP] 미구현 항목: " + item.DisplayName);
                return;
            }

            item.Status = "Running";
            // Grid inputs are synced into the item before AverageCount, SamplingDelay, the DAC
            // targets and SourceDelay are read below, so edits made in the grid apply to this run.
            SyncInputsFromGrid(item, map);
            ScrollRowToMiddle(dataGridView1, map.Header);
            dataGridView1.ClearSelection();
            dataGridView1.Rows[map.Header].Selected = true;

            // Probe mode is sent only for TwoProbe or FourProbe; for any other value, no probe
            // command is sent.
            if (item.Probe == ProbeMode.TwoProbe) await command.SendTransmit2ProbeAsync();
            else if (item.Probe == ProbeMode.FourProbe) await command.SendTransmit4ProbeAsync();

            // CV fixes the voltage range to the item's range and puts current on auto range at
            // FixedOppositeRangeIndex. Every other mode does the reverse for current and voltage.
            if (item.Mode == CalMode.CV)
            {
                await command.SendTransmitCCCVAsync();
                await command.SendTransmitVoltageRangeAsync(item.RangeName, false);
                await command.SendTransmitCurrentAutoRangeAsync(FixedOppositeRangeIndex(item), false);
            }
            else
            {
                await command.SendTransmitCCCCAsync();
                await command.SendTransmitCurrentRangeAsync(item.RangeName, false);
                await command.SendTransmitVoltageAutoRangeAsync(FixedOppositeRangeIndex(item), false);
            }

            int count = item.AverageCount;
            int sampleDelay = item.SamplingDelay;

            // 1번째 포인트
            token.ThrowIfCancellationRequested();
            // Both points follow the same order: store the target in the shared state, send the
            // DAC output, settle, then call MeasurePoint. Settling means repeated 6517 reads for
            // low-current items and a plain wait otherwise. MeasurePoint gets true for the first
            // point and false for the second.
            state.TargetVoltage = item.TargetDac1;
            await command.SendTransmitDacOutputAmplAsync();
            await SettleLowCurrentOrDelayAsync(item, item.SourceDelay, token);
            await MeasurePoint(item, map, true, count, sampleDelay, token);

            // 2번째 포인트
            token.ThrowIfCancellationRequested();
            state.TargetVoltage = item.TargetDac2;
            await command.SendTransmitDacOutputAmplAsync();
            await SettleLowCurrentOrDelayAsync(item, item.SourceDelay, token);
            await MeasurePoint(item, map, false, count, sampleDelay, token);

            // ComputeAndStore runs only after both points are measured. A cancellation before this
            // point throws, so no fit is computed and DONE is not logged.
            ComputeAndStore(item, map);
            await Task.Delay(OutputOffSettleMs, token);
            Console.WriteLine("[DONE] " + item.DisplayName + " 측정 완료 (Status=" + item.Status + ")");
        }
    }
}
