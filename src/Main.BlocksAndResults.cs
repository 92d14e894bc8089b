/*
 * Runs the measurement blocks of a calibration run and keeps their results: each block sets a
 * source level, waits, averages readings from the reference meter and optionally the SMU, and
 * turns two points into a ratio and offset line. The +/- blocks fit their own numbers into the
 * item or one of its extra levels, while the single-point paths store points on the item and
 * ComputeAndStoreToItem fits the line from them. When the Write Cal box is checked the result goes
 * out as a cal command built from the range index, and with the EEPROM box also checked a "save"
 * follows. Results are copied into settings.CalResults under a key of category, range, aux type
 * and measure override, and copied back when an item is selected. The rest are connect/disconnect
 * toggles for the instruments and a tree helper that checks only the "Test" leaves.
 */
using MaterialSkin;
using MaterialSkin.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Windows.Forms.VisualStyles;
using System.Reflection.Emit;
using Newtonsoft.Json;

namespace SMU_Auto_Cailbration
{
    /// <summary>
    /// 메인 폼에서 교정 목록 트리를 표시하고 자동 측정을 수행하는 클래스입니다.
    /// </summary>
    public partial class Main : Form
    {
        /// <summary>
        /// +/- 4레벨(L2–L5) 추가 측정. WriteCal 이 켜져 있으면 Plus/Minus Ratio·Offset 를 저장한다.
        /// </summary>
        private async Task RunExtraPlusMinusLevelAsync(
            CalibrationItem item,
            PlusMinusLevel lvl,
            string title,
            bool writeCal,
            System.Threading.CancellationToken token)
        {
            // The range index is sent in hex, so range 10 goes out as "A"; the same hx is used by
            // the Ref command and by the swapped cal commands below.
            string hx = WriteCalRangeIndex(item).ToString("X");
            string sfx = lvl.Suffix; // "2", "3", ...
            // Blank or whitespace-only refs fall back to "0", so the Ref command always carries
            // two values.
            string minusRef = string.IsNullOrWhiteSpace(lvl.MinusRef) ? "0" : lvl.MinusRef.Trim();
            string plusRef = string.IsNullOrWhiteSpace(lvl.PlusRef) ? "0" : lvl.PlusRef.Trim();

            // ── 레벨별 Ref 전송 (입력이 없으면 기본 "0"/"0").
            Console.WriteLine($"[{item.PlusMinusRefCmd}{sfx}] 사용자값: {item.PlusMinusRefCmd}{sfx} {hx} {minusRef} {plusRef}");
            // The level's Ref values are sent before either block runs, so they are in place when
            // the Minus and Plus steps are sourced.
            await command.SendCalCommandAsync($"{item.PlusMinusRefCmd}{sfx} {hx} {minusRef} {plusRef}");

            // ── Minus 단계 → Plus 단계 (2번째 레벨과 동일 순서) ──
            await RunOneExtraBlockAsync(item, lvl, title, minus: true, token);
            // Each call fills its half of lvl (points, ratio, offset) and, if WriteCalCheckBox is
            // checked, already sends its own suffixed cal command; the swapped commands below are
            // sent after those.
            await RunOneExtraBlockAsync(item, lvl, title, minus: false, token);

            // ── Write Cal ──
            // 이 소스 타입에서는 minus 값을 Plus 쪽 명령에, plus 값을 Minus 쪽 명령에 보낸다 (임시 SWAP).
            if (writeCal && ShouldSwapPlusMinus(item))
            {
                // Invariant culture keeps '.' as the decimal separator in the command text; slopes
                // get 12 decimals and offsets 18, so a ratio of 1.001 becomes "1.001000000000".
                var inv = System.Globalization.CultureInfo.InvariantCulture;
                string mSlope = lvl.PlusRatio.ToString("F12", inv);
                string mOff = lvl.PlusOffset.ToString("F18", inv);
                string pSlope = lvl.MinusRatio.ToString("F12", inv);
                string pOff = lvl.MinusOffset.ToString("F18", inv);
                Console.WriteLine($"[임시-SWAP L{lvl.Level}] Minus←Plus: {item.PlusMinusMinusCmd}{sfx} {hx} {mSlope} {mOff}");
                await command.SendCalCommandAsync($"{item.PlusMinusMinusCmd}{sfx} {hx} {mSlope} {mOff}");
                Console.WriteLine($"[임시-SWAP L{lvl.Level}] Plus←Minus: {item.PlusMinusPlusCmd}{sfx} {hx} {pSlope} {pOff}");
                await command.SendCalCommandAsync($"{item.PlusMinusPlusCmd}{sfx} {hx} {pSlope} {pOff}");
                // One save is sent after both swapped writes, and only when the EEPROM box exists
                // and is checked.
                if (EEPROMCheckBox != null && EEPROMCheckBox.Checked) await command.SendCalCommandAsync("save");
            }
        }

        /// <summary>
        /// +/- 4레벨 Minus 또는 Plus 블록 1회 (L2–L5).
        /// 2레벨 [RunOnePlusMinusBlockAsync]와 동일한 실측 시퀀스.
        /// </summary>
        private async Task RunOneExtraBlockAsync(
            CalibrationItem item,
            PlusMinusLevel lvl,
            string title,
            bool minus,
            System.Threading.CancellationToken token)
        {
            // The same count and sampling delay apply to both points of this block.
            int count = item.AverageCount;
            int sampleDelay = item.SamplingDelay;
            // pfxLabel only labels stage text and log lines; the cal command name is built
            // separately from the item's Plus/Minus command and lvl.Suffix.
            string pfxLabel = ExtraBlockPrefix(lvl.Level, minus);
            // Targets are strings: they are placed in state.TargetVoltage for the DAC output and,
            // for DMM-only items, parsed as the y values of the fit.
            string step1 = minus ? lvl.MinusTargetDac1 : lvl.PlusTargetDac1;
            string step2 = minus ? lvl.MinusTargetDac2 : lvl.PlusTargetDac2;
            int delay1 = minus ? lvl.MinusSourceDelay : lvl.PlusSourceDelay;
            int delay2 = minus ? lvl.MinusSourceDelay2 : lvl.PlusSourceDelay2;

            // Cancellation is checked before each source step, and the settle and read calls also
            // receive the token, so a cancel can stop the block between or inside points.
            token.ThrowIfCancellationRequested();
            SetRunStage($"{pfxLabel} Current Source Step 1 (A)");
            // The target goes into shared state right before the parameterless DAC send; the same
            // state field is overwritten for step 2.
            state.TargetVoltage = step1;
            await command.SendTransmitDacOutputAmplAsync();
            SetRunStage($"{pfxLabel} Delay 1");
            // Each step settles with its own delay, delay1 here and delay2 for the second step.
            await SettleLowCurrentOrDelayAsync(item, delay1, token);
            SetRunStage($"{pfxLabel} Real 1 (A)");
            // d is the reference meter reading and s the SMU reading; s is 0 for items that don't
            // read the SMU.
            var (d1, s1) = await ReadPointForItemAsync(item, count, sampleDelay, token);

            token.ThrowIfCancellationRequested();
            SetRunStage($"{pfxLabel} Current Source Step 2 (A)");
            state.TargetVoltage = step2;
            await command.SendTransmitDacOutputAmplAsync();
            SetRunStage($"{pfxLabel} Delay 2");
            await SettleLowCurrentOrDelayAsync(item, delay2, token);
            SetRunStage($"{pfxLabel} Real 2 (A)");
            var (d2, s2) = await ReadPointForItemAsync(item, count, sampleDelay, token);

            // Raw points are stored before the fit, so they are kept even when the fit fails.
            if (minus)
            {
                lvl.MinusDmm1 = d1; lvl.MinusSmu1 = s1;
                lvl.MinusDmm2 = d2; lvl.MinusSmu2 = s2;
            }
            else
            {
                lvl.PlusDmm1 = d1; lvl.PlusSmu1 = s1;
                lvl.PlusDmm2 = d2; lvl.PlusSmu2 = s2;
            }

            double ratio = 0, offset = 0;
            bool ok = false;
            // With SMU readings the fit maps SMU to DMM: d1=1.002, d2=0.001, s1=1.0, s2=0.0 gives
            // ratio 1.001/1.0=1.001 and offset 0.001-1.001*0=0.001.
            if (item.ReadsSmu)
            {
                double denom = s1 - s2;
                ok = denom != 0;
                if (ok) { ratio = (d1 - d2) / denom; offset = d2 - ratio * s2; }
                else Console.WriteLine($"[ERROR] {item.DisplayName} {pfxLabel}: SMU 분모 0");
            }
            else
            {
                // Without SMU readings the fit maps DMM to target: t1=1, t2=0, d1=0.998, d2=0.002
                // gives ratio 1/0.996≈1.004016 and offset 0-1.004016*0.002≈-0.002008. These
                // TryParse calls use the current culture.
                if (double.TryParse(step1, out double t1) && double.TryParse(step2, out double t2))
                {
                    double denom = d1 - d2;
                    ok = denom != 0;
                    if (ok) { ratio = (t1 - t2) / denom; offset = t2 - ratio * d2; }
                    else Console.WriteLine($"[ERROR] {item.DisplayName} {pfxLabel}: DMM 분모 0");
                }
                else Console.WriteLine($"[ERROR] {item.DisplayName} {pfxLabel}: 목표값 파싱 실패");
            }
            // Source items get both ratio and offset negated, only when the fit succeeded; a
            // failed fit keeps 0 and 0.
            if (ok && item.IsSource) { ratio = -ratio; offset = -offset; }

            // Stored whether or not ok is set, so a failed fit leaves 0/0 on the level.
            if (minus) { lvl.MinusRatio = ratio; lvl.MinusOffset = offset; }
            else { lvl.PlusRatio = ratio; lvl.PlusOffset = offset; }

            // Redraws the item after storing, so the grid shows this block's result before any
            // write.
            LiveRenderItem(item, title);

            // This write depends only on the checkbox, not on ok, so after a failed fit the 0/0
            // values are sent as they stand.
            if (WriteCalCheckBox != null && WriteCalCheckBox.Checked)
            {
                var inv = System.Globalization.CultureInfo.InvariantCulture;
                string hx = WriteCalRangeIndex(item).ToString("X");
                string slope = ratio.ToString("F12", inv);
                string off = offset.ToString("F18", inv);
                // The level suffix is appended to the item's Minus or Plus command name, then the
                // hex range, slope and offset follow as space-separated fields.
                string pfx = (minus ? item.PlusMinusMinusCmd : item.PlusMinusPlusCmd) + lvl.Suffix;
                string cmd = $"{pfx} {hx} {slope} {off}";
                Console.WriteLine($"[WriteCal-{pfxLabel}] 전송: {cmd}");
                await command.SendCalCommandAsync(cmd);
                if (EEPROMCheckBox != null && EEPROMCheckBox.Checked) await command.SendCalCommandAsync("save");
            }
        }

        /// <summary>
        /// +/- 2-level 측정: Step1 소스 → 딜레이 → 측정1 → Step2 소스 → 딜레이 → 측정2
        /// → ratio/offset = (DMM1-DMM2)/(SMU1-SMU2).
        /// Write Cal 이 켜져 있으면 Minus*/Plus* cal 명령을 실시간으로 전송한다.
        /// </summary>
        private async Task RunOnePlusMinusBlockAsync(
            CalibrationItem item, string title, string prefix,
            System.Threading.CancellationToken token)
        {
            int count = item.AverageCount;
            int sampleDelay = item.SamplingDelay;
            // Only the exact string "Minus" selects the minus targets, delays and fields; any
            // other prefix is treated as Plus.
            bool minus = prefix == "Minus";
            string step1 = minus ? item.MinusTargetDac1 : item.PlusTargetDac1;
            string step2 = minus ? item.MinusTargetDac2 : item.PlusTargetDac2;
            int delay1 = minus ? item.MinusSourceDelay : item.PlusSourceDelay;
            int delay2 = minus ? item.MinusSourceDelay2 : item.PlusSourceDelay2;

            token.ThrowIfCancellationRequested();
            SetRunStage($"{prefix} Current Source Step 1 (A)");
            state.TargetVoltage = step1;
            await command.SendTransmitDacOutputAmplAsync();
            SetRunStage($"{prefix} Delay 1");
            await SettleLowCurrentOrDelayAsync(item, delay1, token);
            SetRunStage($"{prefix} Real 1 (A)");
            // Same two-point sequence as RunOneExtraBlockAsync, but the points land on the item's
            // own Minus/Plus fields instead of a level.
            var (d1, s1) = await ReadPointForItemAsync(item, count, sampleDelay, token);

            token.ThrowIfCancellationRequested();
            SetRunStage($"{prefix} Current Source Step 2 (A)");
            state.TargetVoltage = step2;
            await command.SendTransmitDacOutputAmplAsync();
            SetRunStage($"{prefix} Delay 2");
            await SettleLowCurrentOrDelayAsync(item, delay2, token);
            SetRunStage($"{prefix} Real 2 (A)");
            var (d2, s2) = await ReadPointForItemAsync(item, count, sampleDelay, token);

            // Raw points are saved before the fit, so they survive a failed fit.
            if (prefix == "Minus") { item.MinusDmm1 = d1; item.MinusSmu1 = s1; item.MinusDmm2 = d2; item.MinusSmu2 = s2; }
            else { item.PlusDmm1 = d1; item.PlusSmu1 = s1; item.PlusDmm2 = d2; item.PlusSmu2 = s2; }

            // ── Ratio/Offset 계산 ──
            double ratio = 0, offset = 0;
            bool ok = false;
            // Same fit as the extra-level block: ratio = (d1-d2)/(s1-s2), offset = d2 - ratio*s2;
            // a zero SMU span logs an error and leaves 0/0.
            if (item.ReadsSmu)
            {
                double denom = s1 - s2;
                ok = denom != 0;
                if (ok) { ratio = (d1 - d2) / denom; offset = d2 - ratio * s2; }
                else Console.WriteLine($"[ERROR] {item.DisplayName} {prefix}: SMU 분모 0");
            }
            else
            {
                // DMM-only items fit target against DMM; a target that doesn't parse, or two equal
                // DMM readings, logs and leaves 0/0.
                if (double.TryParse(step1, out double t1) && double.TryParse(step2, out double t2))
                {
                    double denom = d1 - d2;
                    ok = denom != 0;
                    if (ok) { ratio = (t1 - t2) / denom; offset = t2 - ratio * d2; }
                    else Console.WriteLine($"[ERROR] {item.DisplayName} {prefix}: DMM 분모 0");
                }
                else Console.WriteLine($"[ERROR] {item.DisplayName} {prefix}: 목표값 파싱 실패");
            }
            // Sign flip for source items, only after a successful fit.
            if (ok && item.IsSource) { ratio = -ratio; offset = -offset; }

            if (prefix == "Minus") { item.MinusRatio = ratio; item.MinusOffset = offset; }
            else { item.PlusRatio = ratio; item.PlusOffset = offset; }

            LiveRenderItem(item, title);

            // ── Write Cal 전송 ──
            if (WriteCalCheckBox != null && WriteCalCheckBox.Checked)
            {
                var inv = System.Globalization.CultureInfo.InvariantCulture;
                string hx = WriteCalRangeIndex(item).ToString("X");
                string slope = ratio.ToString("F12", inv);
                string off = offset.ToString("F18", inv);
                // No level suffix here, unlike the extra-level blocks; the range index is still
                // hex, so 10 becomes "A".
                string pfx = prefix == "Minus" ? item.PlusMinusMinusCmd : item.PlusMinusPlusCmd;
                string cmd = $"{pfx} {hx} {slope} {off}";
                Console.WriteLine($"[WriteCal-{prefix}] 전송: {cmd}");
                await command.SendCalCommandAsync(cmd);
                if (EEPROMCheckBox != null && EEPROMCheckBox.Checked) await command.SendCalCommandAsync("save");
            }
        }

        /// <summary>
        /// 시트 항목 설정에 따라 DMM만 또는 SMU+DMM 평균 판독을 선택해 한 점을 읽음.
        /// ReadsSmu = false 항목은 DMM만 읽음 (SMU 값은 0).
        /// </summary>
        private async Task<(double dmm, double smu)> ReadPointForItemAsync(
            CalibrationItem item, int count, int delay, System.Threading.CancellationToken token)
        {
            // Low current means a current item whose range IsHighCurrent rejects; it picks the
            // low-current reader ahead of the regular current one.
            bool isCurrent = item.MeasuresCurrent;
            bool isLowCurrent = isCurrent && !IsHighCurrent(item.RangeName);

            double smu = 0;
            double dmm;
            // SMU items get a paired average of reference and SMU; others get only the reference
            // average and smu stays 0.
            if (item.ReadsSmu)
            {
                if (isLowCurrent) { var (d, s) = await GetAverageReadingLowCurrentAsync(count, delay, token); dmm = d; smu = s; }
                else if (isCurrent) { var (d, s) = await GetAverageReadingCurrentAsync(count, delay, token); dmm = d; smu = s; }
                else { var (d, s) = await GetAverageReadingAsync(count, delay, token); dmm = d; smu = s; }
            }
            else
            {
                if (isLowCurrent) dmm = await GetAverageReadingDMMLowCurrentAsync(count, delay, token);
                else if (isCurrent) dmm = await GetAverageReadingDMMCurrentAsync(count, delay, token);
                else dmm = await GetAverageReadingDMMAsync(count, delay, token);
            }
            // Nothing is stored here; each caller writes the pair into its own fields.
            return (dmm, smu);
        }

        /// <summary>
        /// 보조 시트(VAux/CAux) 항목 실행.
        /// 2450 판독값이 기준, PD 판독값이 교정 대상이다.
        /// </summary>
        private async Task RunAuxItemToDgv2(
            CalibrationItem item,
            string title,
            System.Threading.CancellationToken token)
        {
            // ComputeAndStoreToItem later replaces "Running" with "Done" or "Error"; the early
            // return after a failed probe skips that step.
            item.Status = "Running";
            // Any AuxType other than "VAux" is handled as current sourcing.
            bool sourceVoltage = item.AuxType == "VAux";

            // The PD side gets its mode and range before the 2450 is reset and its output turned
            // on.
            await command.SetPdModeAsync(sourceVoltage);
            await command.SetPdRangeAsync(WriteCalRangeIndex(item));
            await Setup2450SourceAsync(sourceVoltage, item);
            await PowerOnAfterSetupAsync(token);

            string func = AuxQuantity(item.AuxType);
            string unit = sourceVoltage ? "V" : "A";

            // ── 1st point ──
            token.ThrowIfCancellationRequested();
            SetRunStage($"SMU {func} Source 1 ({unit})");
            double t1;
            // A target that does not parse is sourced as 0.
            double lvl1 = double.TryParse(item.TargetDac1, out t1) ? t1 : 0;
            await Set2450LevelAsync(sourceVoltage, lvl1);
            SetRunStage("Delay 1");
            // Aux points use plain Task.Delay with SourceDelay/SourceDelay2, not the low-current
            // settle used by the SMU blocks.
            await Task.Delay(item.SourceDelay, token);
            // The probe check runs only once, after the first level has settled; on failure the
            // output is turned off and the item is not fitted, saved or written.
            if (await ProbeFailedAsync(item, title, token))
            {
                await gpib.WriteGpibAuxAsync(":OUTP OFF");
                return;
            }
            SetRunStage($"SMU {func} Measure 1 ({unit})");
            // The first averages go to Dmm1/Smu1, with the 2450 reading as Dmm and the PD reading
            // as Smu.
            await MeasureAuxPointToItem(item, isFirst: true, item.AverageCount, item.SamplingDelay, title, token);

            // ── 2nd point ──
            token.ThrowIfCancellationRequested();
            SetRunStage($"SMU {func} Source 2 ({unit})");
            double t2;
            double lvl2 = double.TryParse(item.TargetDac2, out t2) ? t2 : 0;
            await Set2450LevelAsync(sourceVoltage, lvl2);
            SetRunStage("Delay 2");
            await Task.Delay(item.SourceDelay2, token);
            SetRunStage($"SMU {func} Measure 2 ({unit})");
            await MeasureAuxPointToItem(item, isFirst: false, item.AverageCount, item.SamplingDelay, title, token);

            // Output is switched off before the fit; the result is then fitted, saved, redrawn and
            // written in that order, and WriteCalIfEnabledAsync only sends when Status is "Done".
            await gpib.WriteGpibAuxAsync(":OUTP OFF");
            ComputeAndStoreToItem(item);
            SaveItemResult(item);
            LiveRenderItem(item, title);
            await WriteCalIfEnabledAsync(item);
            // OutputOffSettleMs is waited after output off, before the method returns to its
            // caller.
            await Task.Delay(OutputOffSettleMs, token);
            Console.WriteLine($"[DONE-AUX] {title} 측정 완료 (Status={item.Status})");
        }

        /// <summary>
        /// 트리 Write Cal 이 켜져 있고 성공한 항목일 때만 cal 명령을 보낸다.
        /// </summary>
        private async Task WriteCalIfEnabledAsync(CalibrationItem item)
        {
            // Both guards return quietly: an unchecked or absent box, or any status other than
            // "Done", including "Error" set by ComputeAndStoreToItem.
            if (WriteCalCheckBox == null || !WriteCalCheckBox.Checked) return;
            if (item.Status != "Done") return;

            string cmd = BuildWriteCalCommand(item);
            // null comes from an unmapped category or a range index below 1.
            if (cmd == null)
            {
                Console.WriteLine($"[WriteCal] 매핑 없음 — 생략: {item.DisplayName}");
                return;
            }

            // Send failures are logged, not rethrown, so the caller carries on; a failure on the
            // write also skips the save.
            try
            {
                Console.WriteLine($"[WriteCal] 전송: {cmd}");
                await command.SendCalCommandAsync(cmd);
                // EEPROM Write Cal 체크 시엔 Write 후 save 로 EEPROM 에 커밋.
                if (EEPROMCheckBox != null && EEPROMCheckBox.Checked)
                {
                    Console.WriteLine($"[WriteCal] EEPROM 저장(save) 전송");
                    await command.SendCalCommandAsync("save");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[WriteCal] 실패: {item.DisplayName} — {ex.Message}");
            }
        }

        /// <summary>
        /// 교정 항목의 Write Cal 명령어를 구성.
        /// Range = WriteCalRangeIndex (1-based). Ratio/Offset = 실측 계산값.
        /// </summary>
        private string BuildWriteCalCommand(CalibrationItem item)
        {
            // idx is 0 when the range name is not in its lookup array (IndexOf gives -1), which
            // yields null.
            int idx = WriteCalRangeIndex(item);
            if (idx < 1) return null;

            System.Globalization.CultureInfo inv = System.Globalization.CultureInfo.InvariantCulture;
            string slope = item.Ratio.ToString("F12", inv);
            string offset = item.Offset.ToString("F18", inv);
            // Aux and CV commands send the index in decimal, CC and limit commands in hex: idx 12
            // is "12" for calvin2 but "C" for caliin.
            string hexIdx = idx.ToString("X");

            // AuxType is checked before Category, so an aux item gets a calpd command whatever its
            // category.
            if (item.AuxType == "VAux") return $"calpdvin {idx} {slope} {offset}";
            if (item.AuxType == "CAux") return $"calpdiin {idx} {slope} {offset}";

            switch (item.Category)
            {
                case CalCategory.CV_Source_2P: return $"calcvamp2 {idx} {slope} {offset}";
                case CalCategory.CV_Measure_2P: return $"calvin2 {idx} {slope} {offset}";
                case CalCategory.CV_Source_4P: return $"calcvamp4 {idx} {slope} {offset}";
                case CalCategory.CV_Measure_4P: return $"calvin4 {idx} {slope} {offset}";
                case CalCategory.CC_Source: return $"calccamp {hexIdx} {slope} {offset}";
                case CalCategory.CC_Measure: return $"caliin {hexIdx} {slope} {offset}";
                // The 2P and 4P variants of each current limit share one command.
                case CalCategory.CC_High_Limit_2P:
                case CalCategory.CC_High_Limit_4P: return $"calccllim {hexIdx} {slope} {offset}";
                case CalCategory.CC_Low_Limit_2P:
                case CalCategory.CC_Low_Limit_4P: return $"calcchlim {hexIdx} {slope} {offset}";
                case CalCategory.CV_High_Limit: return $"calcvllim {hexIdx} {slope} {offset}";
                case CalCategory.CV_Low_Limit: return $"calcvhlim {hexIdx} {slope} {offset}";
                // Any other category returns null, which WriteCalIfEnabledAsync logs and skips.
                default:
                    return null;
            }
        }

        /// <summary>
        /// 항목의 레인지 인덱스.
        ///   VAux → PDRange_Voltage (1-based)
        ///   CAux → PDRange_Current (1-based)
        ///   SMU Voltage   → VoltageRange (1-based)
        ///   SMU Current   → Command.CurrentRangeIndexOf (16진 문자열)
        /// </summary>
        private int WriteCalRangeIndex(CalibrationItem item)
        {
            // Array positions become 1-based indexes: the first name gives 1 and a name not found
            // gives 0. AuxType is tested before UsesVoltageRange.
            if (item.AuxType == "VAux") return System.Array.IndexOf(PDRange_Voltage, item.RangeName) + 1;
            if (item.AuxType == "CAux") return System.Array.IndexOf(PDRange_Current, item.RangeName) + 1;
            if (item.UsesVoltageRange) return System.Array.IndexOf(VoltageRange, item.RangeName) + 1;

            // Current ranges come back as a hex string, so "A" gives 10.
            string idxStr = Command.CurrentRangeIndexOf(item.RangeName);
            return Convert.ToInt32(idxStr, 16);
        }

        /// <summary>
        /// 보조 시트: 2450 을 *RST 후 소스·미터·OUTP ON.
        /// </summary>
        private async Task Setup2450SourceAsync(bool sourceVoltage, CalibrationItem item)
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            string func = sourceVoltage ? "VOLT" : "CURR";
            double srcRange = Aux2450SourceRange(item);

            // *RST runs first, so every later setting starts from the instrument's reset state.
            await gpib.WriteGpibAuxAsync("*RST");
            await gpib.WriteGpibAuxAsync($":SOUR:FUNC {func}");
            // The range is set only for names Aux2450SourceRange maps; otherwise the reset range
            // is kept.
            if (srcRange > 0)
            {
                // 예: :SOUR:VOLT:RANG 0.01 / :SOUR:CURR:RANG 0.01.
                await gpib.WriteGpibAuxAsync($":SOUR:{func}:RANG {srcRange.ToString("R", inv)}");
            }
            // The level is zeroed and readback turned on before OUTP ON, so the output comes up at
            // 0 until Set2450LevelAsync sets the first point.
            await gpib.WriteGpibAuxAsync($":SOUR:{func} 0");
            await gpib.WriteGpibAuxAsync($":SOUR:{func}:READ:BACK ON");
            await gpib.WriteGpibAuxAsync(":OUTP ON");
        }

        // 보조 시트 2450 소스 레인지 (범위명 → 값). 매핑이 없으면 0 (레인지 명령 생략).
        private static double Aux2450SourceRange(CalibrationItem item)
        {
            // Names match exactly: "1mA" gives 0.001, while "1 mA" falls to the default 0.
            switch (item.RangeName)
            {
                // 전압
                case "10mV":  return 0.01;
                case "100mV": return 0.1;
                case "1V":    return 1.0;
                // 전류
                case "100uA": return 0.0001;
                case "1mA":   return 0.001;
                case "10mA":  return 0.01;
                default:      return 0;
            }
        }

        /// <summary>
        /// Sends one level for the chosen function, e.g. VOLT and 0.005 give ":SOUR:VOLT 0.005".
        /// </summary>
        private async Task Set2450LevelAsync(bool sourceVoltage, double level)
        {
            string func = sourceVoltage ? "VOLT" : "CURR";
            // The level uses default double formatting with a decimal point, whatever the PC's
            // culture.
            await gpib.WriteGpibAuxAsync($":SOUR:{func} {level.ToString(CultureInfo.InvariantCulture)}");
        }

        /// <summary>
        /// 2450 실측 기준 판독 (:MEAS:VOLT? / :MEAS:CURR?).
        /// </summary>
        private async Task<double> Read2450SourceAsync(bool sourceVoltage)
        {
            // The 2450's own measurement of its output is the reference value for the aux fit.
            string q = sourceVoltage ? ":MEAS:VOLT?" : ":MEAS:CURR?";
            string resp = await gpib.QueryGpibAuxAsync(q);
            // The second argument is true for current sourcing, selecting the unit on the display.
            UpdateDmmDisplay("2450", !sourceVoltage /* CAux=전류 단위(A), VAux=전압(V) */, resp);
            // A response that fails to parse counts as 0 and is averaged in like any other
            // reading.
            return double.TryParse(resp, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;
        }

        /// <summary>
        /// Takes count pairs of 2450 and PD readings and stores their averages as one point; each
        /// pair waits delay first, then reads the 2450 and the PD back to back.
        /// </summary>
        private async Task MeasureAuxPointToItem(
            CalibrationItem item, bool isFirst, int count, int delay, string title,
            System.Threading.CancellationToken token)
        {
            bool sourceVoltage = item.AuxType == "VAux";
            var refVals = new List<double>();
            var pdVals = new List<double>();

            for (int i = 0; i < count; i++)
            {
                token.ThrowIfCancellationRequested();
                await Task.Delay(delay, token);
                double rv = await Read2450SourceAsync(sourceVoltage);
                refVals.Add(rv);
                double pv = await command.GetPdAsync();
                pdVals.Add(pv);
                Console.WriteLine($"[Aux {i + 1}/{count}] 2450: {rv}, PD: {pv}");
            }

            // With count of 0 or less both averages are 0.
            double dmm = refVals.Count > 0 ? refVals.Average() : 0;
            double smu = pdVals.Count > 0 ? pdVals.Average() : 0;
            // Diagnostics see the averages before they are stored.
            DiagnoseAuxPath(item, dmm, smu);

            // Reference average goes to Dmm and PD average to Smu, so for an item that reads the
            // SMU, ComputeAndStoreToItem fits the PD reading against the reference.
            if (isFirst) { item.Dmm1 = dmm; item.Smu1 = smu; }
            else { item.Dmm2 = dmm; item.Smu2 = smu; }
            LiveRenderItem(item, title);
        }

        /// <summary>
        /// 한 점(DMM1 또는 DMM2) 측정: ReadsSmu 항목은 SMU+DMM 평균,
        /// 그 외에는 DMM만 평균.
        /// </summary>
        private async Task MeasurePointToItem(
            CalibrationItem item, bool isFirst, int count, int delay, string title, System.Threading.CancellationToken token)
        {
            // Same reader choice as ReadPointForItemAsync, but this version runs
            // DiagnoseMeasurePathAsync on the reference average and stores the point on the item.
            double smu = 0;
            bool isCurrent = item.MeasuresCurrent;
            bool isLowCurrent = isCurrent && !IsHighCurrent(item.RangeName);

            double dmm;
            if (item.ReadsSmu)
            {
                if (isLowCurrent)
                {
                    var (d, s) = await GetAverageReadingLowCurrentAsync(count, delay, token);
                    dmm = d; smu = s;
                }
                else if (isCurrent)
                {
                    var (d, s) = await GetAverageReadingCurrentAsync(count, delay, token);
                    dmm = d; smu = s;
                }
                else
                {
                    var (d, s) = await GetAverageReadingAsync(count, delay, token);
                    dmm = d; smu = s;
                }
            }
            else
            {
                // SMU 없는 시트 방식
                if (isLowCurrent) dmm = await GetAverageReadingDMMLowCurrentAsync(count, delay, token);
                else if (isCurrent) dmm = await GetAverageReadingDMMCurrentAsync(count, delay, token);
                else dmm = await GetAverageReadingDMMAsync(count, delay, token);
            }

            // Diagnostics run before the point is stored and rendered.
            await DiagnoseMeasurePathAsync(item, dmm);

            if (isFirst) { item.Dmm1 = dmm; item.Smu1 = smu; }
            else { item.Dmm2 = dmm; item.Smu2 = smu; }

            LiveRenderItem(item, title);
        }

        /// <summary>
        /// Fits a line through the item's two stored points and sets Status; on any failure it sets
        /// "Error" and returns with Ratio and Offset left as they were.
        /// </summary>
        private void ComputeAndStoreToItem(CalibrationItem item)
        {
            double ratio, offset;
            if (item.ReadsSmu)
            {
                // SMU 사용 계산: Ratio = (DMM1 – DMM2) / (SMU1 – SMU2), Offset = DMM2 – Ratio × SMU2
                double denom = item.Smu1 - item.Smu2;
                if (denom == 0)
                {
                    item.Status = "Error";
                    Console.WriteLine($"[ERROR] {item.DisplayName}: SMU 분모 0");
                    return;
                }
                // Example: Smu1=2, Smu2=1, Dmm1=2.01, Dmm2=1.0 gives ratio 1.01/1=1.01 and offset
                // 1.0-1.01*1=-0.01.
                ratio = (item.Dmm1 - item.Dmm2) / denom;
                offset = item.Dmm2 - ratio * item.Smu2;
            }
            else
            {
                // SMU 없는 시트: target(DAC)를 y, DMM를 x로 2점
                if (!double.TryParse(item.TargetDac1, out double t1) || !double.TryParse(item.TargetDac2, out double t2))
                {
                    item.Status = "Error";
                    Console.WriteLine($"[ERROR] {item.DisplayName}: 목표값 파싱 실패");
                    return;
                }
                // Target values are the y axis here, parsed with the current culture, and the DMM
                // readings the x axis.
                double denom = item.Dmm1 - item.Dmm2;
                if (denom == 0)
                {
                    item.Status = "Error";
                    Console.WriteLine($"[ERROR] {item.DisplayName}: DMM 분모 0");
                    return;
                }
                ratio = (t1 - t2) / denom;
                offset = t2 - ratio * item.Dmm2;
            }
            item.Ratio = ratio;
            item.Offset = offset;
            // "Done" is set only after both values are written; unlike the +/- blocks, no sign
            // flip is applied for source items.
            item.Status = "Done";
        }

        /// <summary>
        /// Null AuxType and MeasureOverride become empty segments, so CC_Source on "1mA" with
        /// neither gives "CC_Source|1mA||", and items differing only in aux type or override keep
        /// separate results.
        /// </summary>
        private static string ResultKey(CalibrationItem item) =>
            $"{item.Category}|{item.RangeName}|{item.AuxType ?? ""}|{item.MeasureOverride?.ToString() ?? ""}";

        private void SaveItemResult(CalibrationItem item)
        {
            // The dictionary is created on first use; an existing entry with the same key is
            // replaced.
            if (settings.CalResults == null) settings.CalResults = new Dictionary<string, CalResult>();
            settings.CalResults[ResultKey(item)] = new CalResult
            {
                Dmm1 = item.Dmm1,
                Dmm2 = item.Dmm2,
                Smu1 = item.Smu1,
                Smu2 = item.Smu2,
                Ratio = item.Ratio,
                Offset = item.Offset,
                Status = item.Status,

                // Minus/Plus
                MinusDmm1 = item.MinusDmm1,
                MinusDmm2 = item.MinusDmm2,
                MinusSmu1 = item.MinusSmu1,
                MinusSmu2 = item.MinusSmu2,
                MinusRatio = item.MinusRatio,
                MinusOffset = item.MinusOffset,

                PlusDmm1 = item.PlusDmm1,
                PlusDmm2 = item.PlusDmm2,
                PlusSmu1 = item.PlusSmu1,
                PlusSmu2 = item.PlusSmu2,
                PlusRatio = item.PlusRatio,
                PlusOffset = item.PlusOffset,

                // +/- 4레벨 (L2–L5)
                ExtraLevels = item.ExtraLevels.Select(l => new PlusMinusLevelResult
                {
                    Level = l.Level,
                    MinusDmm1 = l.MinusDmm1, MinusDmm2 = l.MinusDmm2,
                    MinusSmu1 = l.MinusSmu1, MinusSmu2 = l.MinusSmu2,
                    MinusRatio = l.MinusRatio, MinusOffset = l.MinusOffset,
                    PlusDmm1 = l.PlusDmm1, PlusDmm2 = l.PlusDmm2,
                    PlusSmu1 = l.PlusSmu1, PlusSmu2 = l.PlusSmu2,
                    PlusRatio = l.PlusRatio, PlusOffset = l.PlusOffset
                }).ToList()
            };
        }

        // 트리에서 항목 선택 시 이전 측정 결과 복원.
        private void LoadItemResult(CalibrationItem item)
        {
            // A missing or null saved entry leaves the item unchanged.
            if (item == null || settings.CalResults == null) return;
            if (!settings.CalResults.TryGetValue(ResultKey(item), out var saved) || saved == null) return;
            item.Dmm1 = saved.Dmm1;
            item.Dmm2 = saved.Dmm2;
            item.Smu1 = saved.Smu1;
            item.Smu2 = saved.Smu2;
            item.Ratio = saved.Ratio;
            item.Offset = saved.Offset;
            // An empty saved Status keeps the item's current status.
            if (!string.IsNullOrEmpty(saved.Status)) item.Status = saved.Status;

            // Minus/Plus
            item.MinusDmm1 = saved.MinusDmm1;
            item.MinusDmm2 = saved.MinusDmm2;
            item.MinusSmu1 = saved.MinusSmu1;
            item.MinusSmu2 = saved.MinusSmu2;
            item.MinusRatio = saved.MinusRatio;
            item.MinusOffset = saved.MinusOffset;
            item.PlusDmm1 = saved.PlusDmm1;
            item.PlusDmm2 = saved.PlusDmm2;
            item.PlusSmu1 = saved.PlusSmu1;
            item.PlusSmu2 = saved.PlusSmu2;
            item.PlusRatio = saved.PlusRatio;
            item.PlusOffset = saved.PlusOffset;

            // +/- 4레벨 (트리에서 재시작 시 복원)
            if (saved.ExtraLevels != null)
            {
                // Levels are matched by Level number; an item level with no saved match keeps its
                // values, and saved levels absent from the item are ignored.
                foreach (var lvl in item.ExtraLevels)
                {
                    var s = saved.ExtraLevels.FirstOrDefault(x => x.Level == lvl.Level);
                    if (s == null) continue;
                    lvl.MinusDmm1 = s.MinusDmm1; lvl.MinusDmm2 = s.MinusDmm2;
                    lvl.MinusSmu1 = s.MinusSmu1; lvl.MinusSmu2 = s.MinusSmu2;
                    lvl.MinusRatio = s.MinusRatio; lvl.MinusOffset = s.MinusOffset;
                    lvl.PlusDmm1 = s.PlusDmm1; lvl.PlusDmm2 = s.PlusDmm2;
                    lvl.PlusSmu1 = s.PlusSmu1; lvl.PlusSmu2 = s.PlusSmu2;
                    lvl.PlusRatio = s.PlusRatio; lvl.PlusOffset = s.PlusOffset;
                }
            }
        }

        /// <summary>
        /// 이전 시작 버튼 처리: 0.2V 레인지의 CV Source 교정을 2probe, 4probe 순으로 수행.
        /// </summary>
        private async void StartButton_Click_OLD(object sender, EventArgs e)
        {
            // The 4probe run starts only after the 2probe run completes; an exception in either
            // shows a message box and skips the rest.
            try
            {
                // CV Source 만 수행
                await RunCvSourceCalibration(dataGridView1, "0.2V", "2probe");
                await RunCvSourceCalibration(dataGridView1, "0.2V", "4probe");
            }
            catch (Exception exception)
            {
                MessageBox.Show("측정 중 오류 발생: " + exception.Message);
            }
        }

        /// <summary>
        /// Returns the second column's text, or an empty string for a row past the end or an empty
        /// cell.
        /// </summary>
        private string GetGridValue(int rowIndex)
        {
            if (rowIndex >= dataGridView1.Rows.Count) return "";
            return dataGridView1.Rows[rowIndex].Cells[1].Value?.ToString() ?? "";
        }

        private async void MOTiVConnectionButton_Click(object sender, EventArgs e)
        {
            // The panel's connected state decides the action: connected means disconnect,
            // otherwise connect.
            if (IsPanelConnected(MOTiVPanel))
            {
                // 이미 연결되어 있으므로 해제
                tcp.DisconnectTcp();
                return;
            }

            string ip = settings.TcpIp;
            // A port that is not an integer stops the connect before any network call.
            if (!int.TryParse(settings.Port, out int port))
            {
                MessageBox.Show("Port 번호를 올바르게 입력하세요");
                return;
            }

            // The model name is fetched only after a successful connection.
            if (!await ConnectMotivWithRetryAsync(ip, port))
            {
                Console.WriteLine("SMU 연결 실패");
                return;
            }

            await UpdateModelNameAsync();
        }

        private async void SwitchingConnectionButton_Click(object sender, EventArgs e)
        {
            if (IsPanelConnected(SwitchingPanel))
            {
                switchSession.Disconnect(false);
                return;
            }

            await ConnectSwitchWithRetryAsync();
        }

        private void VoltageConnectionButton_Click(object sender, EventArgs e)
        {
            // Same toggle as the other buttons; the configured GPIB address is passed as a string.
            if (IsPanelConnected(VoltagePanel))
            {
                // 이미 연결되어 있으므로 해제
                gpib.DisconnectVoltage();
            }
            else
                // 연결처리
                gpib.ConnectVoltage(settings.GpibAddress_Voltage.ToString());
        }

        private void LowCurrentConnectionButton_Click(object sender, EventArgs e)
        {
            if (IsPanelConnected(LowCurrentPanel))
            {
                gpib.DisconnectCurrent();
            }
            else
                gpib.ConnectCurrent(settings.GpibAddress_Current.ToString());
        }

        // Aux시트 (PD 전압, PD 전류) 측정 연동
        private void AUXConnectionButton_Click(object sender, EventArgs e)
        {
            if (IsPanelConnected(AuxPanel))
            {
                gpib.DisconnectAux();
            }
            else
                gpib.ConnectAux(settings.GpibAddress_Aux.ToString());
        }

        /// <summary>
        /// 자동 교정용: "Test" 노드만 체크하고 나머지 분야(Aux/Minus/Plus) 노드는 체크 해제.
        /// </summary>
        private void CheckTestLeavesOnly()
        {
            // BeginUpdate/EndUpdate batch redraws, and _suppressAfterCheck is raised for the bulk
            // change and lowered in finally, so it is cleared even if an exception occurs.
            treeView1.BeginUpdate();
            _suppressAfterCheck = true;
            try
            {
                SetLeafCheckedByTypeDfs(treeView1.Nodes, "Test");
            }
            finally
            {
                _suppressAfterCheck = false;
                treeView1.EndUpdate();
            }
        }
    }

}
