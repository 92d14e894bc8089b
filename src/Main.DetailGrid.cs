/*
 * Builds the label/value rows that the detail grid shows for one calibration item, and keeps the
 * per-range test settings that the test view uses. RenderItemToGrid2 clears the grid and adds a
 * title row tagged with the item. It then adds the fixed opposite-range, resistor and filter rows,
 * followed by step, delay and result rows. Every row gets its header number from one counter
 * passed by ref through all the row helpers. The opposite-limit helpers scale the range magnitude
 * by OppositeLimitHeadroom and send it to whichever limit the item is not calibrating. Test
 * settings live in settings.TestSettings under "group::category::range" keys, which
 * GetOrCreateTestConfig creates or regenerates and MigrateTestSettingsKeys converts from two-part
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using MaterialSkin;
using NationalInstruments.VisaNS;
using Newtonsoft.Json;
using System.IO.Ports;
using System.Linq;

namespace SMU_Auto_Cailbration
{
    public partial class Main : Form
    {
        /// <summary>
        /// Multiplies the parsed range magnitude by the headroom factor and prints it with 15
        /// decimals in the invariant culture, so the decimal separator is always '.'. The result is
        /// never negated here, and an unparsable range gives 0.
        /// </summary>
        private static string OppositeLimitValue(CalibrationItem item)
        {
            return (RangeMagnitude(item.RangeName) * OppositeLimitHeadroom)
                .ToString("F15", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Targets the limit opposite the one under calibration: a high-limit item sends the low
        /// limit, and any other item sends the high limit. The same positive value is used in both
        /// cases.
        /// </summary>
        private Task SendOppositeLimitDacAsync(CalibrationItem item)
        {
            return item.IsHighLimit
                ? command.SendTransmitLowLimitAsync(OppositeLimitValue(item))
                : command.SendTransmitHighLimitAsync(OppositeLimitValue(item));
        }

        /// <summary>
        /// Read from the ConfigManager singleton on every access, so a settings change takes effect
        /// at the next call without caching.
        /// </summary>
        private static bool LimitTestOppositeMode
        {
            get => ConfigManager.Instance.Settings.LimitTestOppositeFromValue;
        }

        /// <summary>
        /// Same magnitude as OppositeLimitValue, but negated for high-limit items. For example, a
        /// high-limit item on "10V" sends a low limit of -(10 × headroom), while a low-limit item
        /// on that range sends +(10 × headroom).
        /// </summary>
        private static string OppositeLimitSignedValue(CalibrationItem item)
        {
            double v = RangeMagnitude(item.RangeName) * OppositeLimitHeadroom;

            if (item.IsHighLimit) v = -v;

            return v.ToString("F15", System.Globalization.CultureInfo.InvariantCulture);
        }

        private Task SendOppositeLimitSignedAsync(CalibrationItem item)
        {
            return item.IsHighLimit
                ? command.SendTransmitLowLimitAsync(OppositeLimitSignedValue(item))
                : command.SendTransmitHighLimitAsync(OppositeLimitSignedValue(item));
        }

        /// <summary>
        /// Here the sign depends on testMode, not on which limit the item calibrates: with testMode
        /// true the value is negative for both high- and low-limit items.
        /// </summary>
        private static string OppositeLimitBoxValue(CalibrationItem item, bool testMode)
        {
            double v = RangeMagnitude(item.RangeName) * OppositeLimitHeadroom;

            if (testMode) v = -v;

            return v.ToString("F15", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Routes the testMode-signed value exactly as the other senders do: low limit for
        /// high-limit items, high limit otherwise.
        /// </summary>
        private Task SendOppositeLimitAsync(CalibrationItem item, bool testMode)
        {
            string boxVal = OppositeLimitBoxValue(item, testMode);

            return item.IsHighLimit
                ? command.SendTransmitLowLimitAsync(boxVal)
                : command.SendTransmitHighLimitAsync(boxVal);
        }

        /// <summary>
        /// Example: a high-limit item on a voltage range with n = 2 gives "Voltage High Limit 2
        /// (V)"; a current-range low-limit item with n = 1 gives "Current Low Limit 1 (A)".
        /// </summary>
        private static string LimitPointLabel(CalibrationItem item, int n)
        {
            string label = item.UsesVoltageRange ? "Voltage" : "Current";
            string unit = item.UsesVoltageRange ? "V" : "A";

            return string.Format("{0} {1} Limit {2} ({3})",
                label, item.IsHighLimit ? "High" : "Low", n, unit);
        }

        /// <summary>
        /// True only for a non-null, non-aux item that measures current on a range IsHighCurrent
        /// rejects; a null item returns false instead of throwing.
        /// </summary>
        private static bool Uses6517LowCurrent(CalibrationItem item)
        {
            return item != null && item.AuxType == null && item.MeasuresCurrent
                && !IsHighCurrent(item.RangeName);
        }

        /// <summary>
        /// Uses the same three-part "group::category::range" layout as TestKey, so filter settings
        /// are stored per group, category and range.
        /// </summary>
        private static string Dmm6517FilterKey(CalibrationItem item)
        {
            string group, category;
            GroupAndCategoryOf(item.Category, out group, out category);
            return group + "::" + category + "::" + item.RangeName;
        }

        /// <summary>
        /// Falls back to "None" when the settings dictionary is missing, the key is absent or the
        /// stored value is blank.
        /// </summary>
        private string CurrentDmmAverageFilter(CalibrationItem item)
        {
            string v;
            if (settings.DmmAverageFilter != null
                && settings.DmmAverageFilter.TryGetValue(Dmm6517FilterKey(item), out v)
                && !string.IsNullOrWhiteSpace(v))
                return v;
            return "None";
        }

        /// <summary>
        /// Same lookup and "None" fallback as the average filter, but against DmmMedianFilter.
        /// </summary>
        private string CurrentDmmMedianFilter(CalibrationItem item)
        {
            string v;
            if (settings.DmmMedianFilter != null
                && settings.DmmMedianFilter.TryGetValue(Dmm6517FilterKey(item), out v)
                && !string.IsNullOrWhiteSpace(v))
                return v;
            return "None";
        }

        /// <summary>
        /// The fixed row shows the quantity opposite to the item's own range: voltage-range items
        /// get a current range row and current-range items get a voltage range row.
        /// </summary>
        private static string OppositeRangeRowLabelOf(CalibrationItem item)
        {
            return item.UsesVoltageRange ? "Current Range" : "Voltage Range";
        }

        private static string[] OppositeRangeChoices(CalibrationItem item)
        {
            return item.UsesVoltageRange ? CurrentRange : VoltageRange;
        }

        /// <summary>
        /// Returns null when the item's category uses no resistor; AddFixedRangeAndResistorRows2
        /// relies on that null to leave the resistor row out.
        /// </summary>
        private string CurrentResistorName(CalibrationItem item)
        {
            string group, category;
            GroupAndCategoryOf(item.Category, out group, out category);
            if (!CategoryUsesResistor(category)) return null;

            return ResistorNameOfIndex(ResistorIndexFor(group, category, item.RangeName));
        }

        /// <summary>
        /// Adds up to four rows after the title: opposite range, switch resistor, and the two DMM
        /// filter rows. editable decides between combo rows and read-only text rows.
        /// </summary>
        private void AddFixedRangeAndResistorRows2(DataGridView dgv, CalibrationItem item, bool editable,
            ref int counter)
        {
            // Aux items and a null item get none of these rows.
            if (item == null || item.AuxType != null) return;

            string rangeLabel = OppositeRangeRowLabelOf(item);
            string curRange = FixedOppositeRange(item);

            if (editable)
                AddComboRow2(dgv, rangeLabel, OppositeRangeChoices(item), curRange, ref counter);
            else
                AddSettingReadonlyRow2(dgv, rangeLabel, curRange, ref counter);

            string curR = CurrentResistorName(item);
            // No resistor row when the category has no resistor, so numbering continues without a
            // gap.
            if (curR != null)
            {
                if (editable)
                    AddComboRow2(dgv, SwitchResistorRowLabel, ResistorNames, curR, ref counter);
                else
                    AddSettingReadonlyRow2(dgv, SwitchResistorRowLabel, curR, ref counter);
            }

            // The filter rows appear only in editable mode and only for low-current DMM items; the
            // read-only view shows no filter rows at all.
            if (editable && Uses6517LowCurrent(item))
            {
                AddComboRow2(dgv, DmmAverageFilterRowLabel, DmmAverageFilterChoices,
                    CurrentDmmAverageFilter(item), ref counter);
                AddComboRow2(dgv, DmmMedianFilterRowLabel, DmmMedianFilterChoices,
                    CurrentDmmMedianFilter(item), ref counter);
            }
        }

        /// <summary>
        /// Replaces column 1 of a new row with a flat drop-down combo cell filled from choices and
        /// returns the row index.
        /// </summary>
        private int AddComboRow2(DataGridView dgv, string label, string[] choices, string value, ref int counter)
        {
            int r = dgv.Rows.Add();
            dgv.Rows[r].Cells[0].Value = label;
            DataGridViewComboBoxCell cell = new DataGridViewComboBoxCell();
            cell.FlatStyle = FlatStyle.Flat;
            cell.DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton;
            foreach (string ch in choices) cell.Items.Add(ch);
            // Only a value present in Items is assigned, otherwise the cell is left blank; a combo
            // value outside its Items makes the grid raise DataError when painting.
            cell.Value = (value != null && cell.Items.Contains(value)) ? value : null;
            dgv.Rows[r].Cells[1] = cell;
            dgv.Rows[r].Cells[0].Style.BackColor = Color.FromArgb(245, 245, 245);
            dgv.Rows[r].Cells[1].Style.BackColor = Color.White;
            // Pre-increment, so the first row added with counter = 0 is numbered "1".
            dgv.Rows[r].HeaderCell.Value = (++counter).ToString();
            return r;
        }

        /// <summary>
        /// Text counterpart of AddComboRow2: only the value cell is made read-only, and the row
        /// takes the next counter number.
        /// </summary>
        private int AddSettingReadonlyRow2(DataGridView dgv, string label, string value, ref int counter)
        {
            int r = dgv.Rows.Add();
            dgv.Rows[r].Cells[0].Value = label;
            dgv.Rows[r].Cells[1].Value = value;
            dgv.Rows[r].Cells[0].Style.BackColor = Color.FromArgb(245, 245, 245);
            dgv.Rows[r].Cells[1].Style.BackColor = Color.White;
            dgv.Rows[r].Cells[1].ReadOnly = true;
            dgv.Rows[r].HeaderCell.Value = (++counter).ToString();
            return r;
        }

        /// <summary>
        /// Rebuilds the whole grid for one item. The row order is: title, fixed
        /// range/resistor/filter rows, limit step and delay (limit items only), sampling delay,
        /// average count, optional NPLC, then one of three layouts (aux, limit, or source/measure).
        /// The bool passed to AddItemRow2 is true for measured or computed values (Dmm, Smu, Ratio,
        /// Offset) and false for configured inputs.
        /// </summary>
        private void RenderItemToGrid2(DataGridView dgv, CalibrationItem item, string title, bool editable = true)
        {
            // dataGridView2 may still be in virtual mode from a test render, so it goes through
            // LeaveVirtual and drops the test view model; other grids are simply cleared.
            if (dgv == dataGridView2) { LeaveVirtual(dgv); _mainVm = null; } else dgv.Rows.Clear();
            if (dgv == dataGridView2) { _currentDetailItem = item; _currentIsTest = false; _stageRowIdx = -1; }   // 항목 갱신 시 테스트 모드/스테이지 행 해제
            // Returns only after clearing, so a null item leaves an empty grid and, for
            // dataGridView2, a null current detail item.
            if (item == null) return;

            int counter = 0;
            // The title row carries the item in its Tag and is read-only across both cells.
            int titleRow = dgv.Rows.Add();
            dgv.Rows[titleRow].Cells[0].Value = title;
            dgv.Rows[titleRow].Cells[1].Value = "";
            dgv.Rows[titleRow].Tag = item;
            dgv.Rows[titleRow].Cells[0].Style.BackColor = Color.LightGray;
            dgv.Rows[titleRow].ReadOnly = true;
            dgv.Rows[titleRow].HeaderCell.Value = (++counter).ToString();

            AddFixedRangeAndResistorRows2(dgv, item, editable, ref counter);

            // Limit 단계 + Source Delay.
            // Limit 측정 이외 Type은 Source에 사용되지 않으므로
            // Step/Delay 표시를 생략.
            if (item.IsLimit)
            {
                AddItemRow2(dgv, LimitStepLabel(item), item.LimitStep, false, ref counter);
                AddItemRow2(dgv, "Delay", item.SourceDelay.ToString(), false, ref counter);
            }
            AddItemRow2(dgv, "Sampling Delay", item.SamplingDelay.ToString(), false, ref counter);
            AddItemRow2(dgv, "Average Count", item.AverageCount.ToString(), false, ref counter);
            // NPLC is shown only for items IsMotivMeasureItem accepts.
            if (IsMotivMeasureItem(item))
                AddItemRow2(dgv, "NPLC", GetItemNplc(item), false, ref counter);

            // The aux layout shows two source/measure pairs. The unit is "V" only when AuxType is
            // exactly "VAux"; any other aux type is shown in "A".
            if (item.AuxType != null)
            {
                string label = AuxQuantity(item.AuxType);
                string senseUnit = item.AuxType == "VAux" ? "V" : "A";

                AddItemRow2(dgv, "SMU " + label + " Source 1 (" + senseUnit + ")", item.TargetDac1, false, ref counter);
                AddItemRow2(dgv, "Delay 1", item.SourceDelay.ToString(), false, ref counter);
                // In this layout the Dmm1/Dmm2 values appear under the SMU measure labels, and
                // Smu1/Smu2 under the MOTiV labels.
                AddItemRow2(dgv, "SMU " + label + " Measure 1 (" + senseUnit + ")", ResultStr(item.Dmm1), true, ref counter);
                AddItemRow2(dgv, "MOTiV 1 (" + senseUnit + ")", ResultStr(item.Smu1), true, ref counter);

                AddItemRow2(dgv, "SMU " + label + " Source 2 (" + senseUnit + ")", item.TargetDac2, false, ref counter);
                AddItemRow2(dgv, "Delay 2", item.SourceDelay2.ToString(), false, ref counter);
                AddItemRow2(dgv, "SMU " + label + " Measure 2 (" + senseUnit + ")", ResultStr(item.Dmm2), true, ref counter);
                AddItemRow2(dgv, "MOTiV 2 (" + senseUnit + ")", ResultStr(item.Smu2), true, ref counter);

                AddItemRow2(dgv, "Ratio", ResultStr(item.Ratio), true, ref counter);
                AddItemRow2(dgv, "Offset", ResultStr(item.Offset), true, ref counter);

                // Header widths are recomputed after the last row, when the counter has reached
                // its final digit count.
                dgv.AutoResizeRowHeadersWidth(DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders);
            }
            else
            {
                // Limit 측정이면 단위를 V 또는 A로 + High/Low 라벨링
                string label = item.UsesVoltageRange ? "Voltage" : "Current";
                string unit = item.UsesVoltageRange ? "V" : "A";

                // The limit layout has no SMU measure rows, only the two target points, the real
                // (DMM) readings, ratio and offset.
                if (item.IsLimit)
                {
                    AddItemRow2(dgv, LimitPointLabel(item, 1), item.TargetDac1, false, ref counter);
                    AddItemRow2(dgv, "Real 1 (" + unit + ")", ResultStr(item.Dmm1), true, ref counter);

                    AddItemRow2(dgv, LimitPointLabel(item, 2), item.TargetDac2, false, ref counter);
                    AddItemRow2(dgv, "Real 2 (" + unit + ")", ResultStr(item.Dmm2), true, ref counter);

                    AddItemRow2(dgv, "Ratio", ResultStr(item.Ratio), true, ref counter);
                    AddItemRow2(dgv, "Offset", ResultStr(item.Offset), true, ref counter);

                    dgv.AutoResizeRowHeadersWidth(DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders);
                }
                else
                {
                    // The measure rows are added only when ReadsSmu is set; the counter advances
                    // only for rows actually added, so header numbers stay contiguous.
                    AddItemRow2(dgv, label + " Source Step 1 (" + unit + ")", item.TargetDac1, false, ref counter);
                    AddItemRow2(dgv, "Delay 1", item.SourceDelay.ToString(), false, ref counter);
                    if (item.ReadsSmu)
                        AddItemRow2(dgv, label + " Measure Step 1 (" + unit + ")", ResultStr(item.Smu1), true, ref counter);
                    AddItemRow2(dgv, "Real 1 (" + unit + ")", ResultStr(item.Dmm1), true, ref counter);

                    AddItemRow2(dgv, label + " Source Step 2 (" + unit + ")", item.TargetDac2, false, ref counter);
                    AddItemRow2(dgv, "Delay 2", item.SourceDelay2.ToString(), false, ref counter);
                    if (item.ReadsSmu)
                        AddItemRow2(dgv, label + " Measure Step 2 (" + unit + ")", ResultStr(item.Smu2), true, ref counter);
                    AddItemRow2(dgv, "Real 2 (" + unit + ")", ResultStr(item.Dmm2), true, ref counter);

                    AddItemRow2(dgv, "Ratio", ResultStr(item.Ratio), true, ref counter);
                    AddItemRow2(dgv, "Offset", ResultStr(item.Offset), true, ref counter);

                    // Plus/minus extension rows exist only in this non-limit, non-aux layout and
                    // follow the main ratio and offset.
                    if (item.UsesPlusMinusExtension)
                    {
                        AddPlusMinusExtensionRows2(dgv, item, ref counter);
                    }

                    dgv.AutoResizeRowHeadersWidth(DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders);
                }
            }
        }

        /// <summary>
        /// Adds the two reference values first, then the full Minus block, then the Plus block,
        /// then each extra level in list order.
        /// </summary>
        private void AddPlusMinusExtensionRows2(DataGridView dgv, CalibrationItem item, ref int counter)
        {
            AddItemRow2(dgv, "Minus Reference Value (A)", item.MinusRef, false, ref counter);
            AddItemRow2(dgv, "Plus Reference Value (A)", item.PlusRef, false, ref counter);
            AddPlusMinusBlock2(dgv, item, "Minus",
                item.MinusSmu1, item.MinusDmm1, item.MinusSmu2, item.MinusDmm2,
                item.MinusRatio, item.MinusOffset, ref counter);
            AddPlusMinusBlock2(dgv, item, "Plus",
                item.PlusSmu1, item.PlusDmm1, item.PlusSmu2, item.PlusDmm2,
                item.PlusRatio, item.PlusOffset, ref counter);
            foreach (PlusMinusLevel lvl in item.ExtraLevels)
                AddExtraLevelRows2(dgv, item, lvl, ref counter);
        }

        /// <summary>
        /// Each extra level repeats the base pattern: minus and plus reference rows, then a minus
        /// block and a plus block built from the level's own fields.
        /// </summary>
        private void AddExtraLevelRows2(DataGridView dgv, CalibrationItem item, PlusMinusLevel lvl, ref int counter)
        {
            AddItemRow2(dgv, ExtraBlockPrefix(lvl.Level, true) + " Reference Value (A)", lvl.MinusRef, false, ref counter);
            AddItemRow2(dgv, ExtraBlockPrefix(lvl.Level, false) + " Reference Value (A)", lvl.PlusRef, false, ref counter);
            AddExtraLevelBlock2(dgv, item, lvl, true, ref counter);
            AddExtraLevelBlock2(dgv, item, lvl, false, ref counter);
        }

        /// <summary>
        /// Picks the Minus* or Plus* fields of lvl according to minus and lays them out like
        /// AddPlusMinusBlock2. Whether measure rows appear still depends on the parent item's
        /// ReadsSmu.
        /// </summary>
        private void AddExtraLevelBlock2(DataGridView dgv, CalibrationItem item, PlusMinusLevel lvl, bool minus, ref int counter)
        {
            string pre = ExtraBlockPrefix(lvl.Level, minus);
            string t1 = minus ? lvl.MinusTargetDac1 : lvl.PlusTargetDac1;
            string t2 = minus ? lvl.MinusTargetDac2 : lvl.PlusTargetDac2;
            string d1 = (minus ? lvl.MinusSourceDelay : lvl.PlusSourceDelay).ToString();
            string d2 = (minus ? lvl.MinusSourceDelay2 : lvl.PlusSourceDelay2).ToString();
            double smu1 = minus ? lvl.MinusSmu1 : lvl.PlusSmu1;
            double dmm1 = minus ? lvl.MinusDmm1 : lvl.PlusDmm1;
            double smu2 = minus ? lvl.MinusSmu2 : lvl.PlusSmu2;
            double dmm2 = minus ? lvl.MinusDmm2 : lvl.PlusDmm2;
            double ratio = minus ? lvl.MinusRatio : lvl.PlusRatio;
            double offset = minus ? lvl.MinusOffset : lvl.PlusOffset;

            AddItemRow2(dgv, pre + " Current Source Step 1 (A)", t1, false, ref counter);
            AddItemRow2(dgv, pre + " Delay 1", d1, false, ref counter);
            if (item.ReadsSmu)
                AddItemRow2(dgv, pre + " Current Measure Step 1 (A)", ResultStr(smu1), true, ref counter);
            AddItemRow2(dgv, pre + " Real 1 (A)", ResultStr(dmm1), true, ref counter);

            AddItemRow2(dgv, pre + " Current Source Step 2 (A)", t2, false, ref counter);
            AddItemRow2(dgv, pre + " Delay 2", d2, false, ref counter);
            if (item.ReadsSmu)
                AddItemRow2(dgv, pre + " Current Measure Step 2 (A)", ResultStr(smu2), true, ref counter);
            AddItemRow2(dgv, pre + " Real 2 (A)", ResultStr(dmm2), true, ref counter);

            AddItemRow2(dgv, pre + " Ratio", ResultStr(ratio), true, ref counter);
            AddItemRow2(dgv, pre + " Offset", ResultStr(offset), true, ref counter);
        }

        /// <summary>
        /// The prefix does two jobs: it is the row label and it selects the item fields. Exactly
        /// "Minus" selects the Minus targets and delays, and any other prefix selects the Plus
        /// ones, while the measured values come in as parameters.
        /// </summary>
        private void AddPlusMinusBlock2(DataGridView dgv, CalibrationItem item, string prefix,
            double smu1, double dmm1, double smu2, double dmm2, double ratio, double offset, ref int counter)
        {
            bool minus = prefix == "Minus";
            string t1 = minus ? item.MinusTargetDac1 : item.PlusTargetDac1;
            string t2 = minus ? item.MinusTargetDac2 : item.PlusTargetDac2;
            string d1 = (minus ? item.MinusSourceDelay : item.PlusSourceDelay).ToString();
            string d2 = (minus ? item.MinusSourceDelay2 : item.PlusSourceDelay2).ToString();

            AddItemRow2(dgv, prefix + " Current Source Step 1 (A)", t1, false, ref counter);
            AddItemRow2(dgv, prefix + " Delay 1", d1, false, ref counter);
            if (item.ReadsSmu)
                AddItemRow2(dgv, prefix + " Current Measure Step 1 (A)", ResultStr(smu1), true, ref counter);
            AddItemRow2(dgv, prefix + " Real 1 (A)", ResultStr(dmm1), true, ref counter);

            AddItemRow2(dgv, prefix + " Current Source Step 2 (A)", t2, false, ref counter);
            AddItemRow2(dgv, prefix + " Delay 2", d2, false, ref counter);
            if (item.ReadsSmu)
                AddItemRow2(dgv, prefix + " Current Measure Step 2 (A)", ResultStr(smu2), true, ref counter);
            AddItemRow2(dgv, prefix + " Real 2 (A)", ResultStr(dmm2), true, ref counter);

            AddItemRow2(dgv, prefix + " Ratio", ResultStr(ratio), true, ref counter);
            AddItemRow2(dgv, prefix + " Offset", ResultStr(offset), true, ref counter);
        }

        /// <summary>
        /// Three "::"-separated parts; MigrateTestSettingsKeys tells the old layout apart only by
        /// the number of parts.
        /// </summary>
        private static string TestKey(string group, string category, string range)
        {
            return group + "::" + category + "::" + range;
        }

        private void OnTestModeToggled()
        {
            System.Console.WriteLine("[Test] 모드 = " + (CustomTestMode ? "커스텀 구간(양끝 지정)" : "기본(±full)"));

            // The grid is re-rendered only when it is currently showing a test and every test
            // coordinate is set; otherwise the toggle is only logged.
            if (_currentIsTest && _currentDetailItem != null
                && _currentTestGroup != null && _currentTestCategory != null && _currentTestRange != null)
            {
                RenderTestToGrid2(dataGridView2, _currentDetailItem,
                    _currentTestGroup, _currentTestCategory, _currentTestRange, _currentTestTitle);
            }
        }

        /// <summary>
        /// Maps an item to its fixed-range definition key. The 2P and 4P variants of each CC limit
        /// share one key. Other items are chosen by range kind and probe; for example, a non-limit
        /// voltage-range item in four-probe mode gives "CvCurrent4P".
        /// </summary>
        private static string FixedRangeKeyOf(CalibrationItem item)
        {
            switch (item.Category)
            {
                case CalCategory.CC_High_Limit_2P:
                case CalCategory.CC_High_Limit_4P:
                    return "CcHighLimitCurrent";

                case CalCategory.CC_Low_Limit_2P:
                case CalCategory.CC_Low_Limit_4P:
                    return "CcLowLimitCurrent";

                case CalCategory.CV_High_Limit:
                    return "CvHighLimitVoltage";

                case CalCategory.CV_Low_Limit:
                    return "CvLowLimitVoltage";

                default:
                    bool isFourProbe = item.Probe == ProbeMode.FourProbe;
                    return item.UsesVoltageRange
                        ? (isFourProbe ? "CvCurrent4P" : "CvCurrent2P")
                        : (isFourProbe ? "CcVoltage4P" : "CcVoltage2P");
            }
        }

        /// <summary>
        /// Resolves in three steps. If no definition matches, a hard-coded "100mA" (voltage-range
        /// items) or "200V" is returned. Otherwise a non-blank per-range override in
        /// settings.FixedRanges wins. Failing both, the definition's DefaultValue is used.
        /// </summary>
        private string FixedOppositeRange(CalibrationItem item)
        {
            string key = FixedRangeKeyOf(item);
            FixedRangeDef def = FixedRangeDefs.FirstOrDefault(d => d.Key == key);

            if (def == null)
                return item.UsesVoltageRange ? "100mA" : "200V";

            string cfg;
            if (settings.FixedRanges != null
                && settings.FixedRanges.TryGetValue(FixedRangeConfigKey(key, item.RangeName), out cfg)
                && !string.IsNullOrWhiteSpace(cfg))
                return cfg;

            return def.DefaultValue;
        }

        /// <summary>
        /// Converts the resolved name with the table for the opposite quantity: the current-range
        /// table for voltage-range items, the voltage-range table otherwise.
        /// </summary>
        private string FixedOppositeRangeIndex(CalibrationItem item)
        {
            string name = FixedOppositeRange(item);
            return item.UsesVoltageRange
                ? Command.CurrentRangeIndexOf(name)
                : Command.VoltageRangeIndexOf(name);
        }

        // 구버전 폴더 범위 키 → 카테고리별 절대 범위 키로 1회 이월한다.
        private void MigrateTestSettingsKeys()
        {
            // Nothing to do, and no save, when no test settings exist.
            if (settings.TestSettings == null || settings.TestSettings.Count == 0) return;

            // Old keys are exactly two parts (category::range); three-part keys are left alone.
            // ToList snapshots them so the dictionary can be changed inside the loop without
            // breaking the enumeration.
            List<KeyValuePair<string, TestConfig>> oldKeys = settings.TestSettings
                .Where(kv => kv.Key.Split(new[] { "::" }, StringSplitOptions.None).Length == 2)
                .ToList();
            if (oldKeys.Count == 0) return;

            int migrated = 0, orphaned = 0;

            foreach (KeyValuePair<string, TestConfig> kv in oldKeys)
            {
                string[] parts = kv.Key.Split(new[] { "::" }, StringSplitOptions.None);
                string category = parts[0];
                string baseRange = parts[1];

                // Example: "C::1mA" with C listed under Source and Measure becomes
                // "Source::C::1mA" and "Measure::C::1mA".
                List<string> groups = GroupsForCategory(category).ToList();
                // A category found in no group keeps its old key and is counted as orphaned
                // instead of being dropped.
                if (groups.Count == 0)
                {
                    System.Console.WriteLine("[Migrate] group 미상 — 옛 키 보존: " + kv.Key);
                    orphaned++;
                    continue;
                }

                foreach (string g in groups)
                {
                    string newKey = TestKey(g, category, baseRange);
                    // An existing three-part key always wins and is never overwritten by migrated
                    // data.
                    if (settings.TestSettings.ContainsKey(newKey)) continue;

                    // Each group gets its own clone, so editing one group's config later cannot
                    // change another's.
                    settings.TestSettings[newKey] = CloneTestSettings(kv.Value);
                    migrated++;
                }

                // The old key is removed even when every target key already existed, so it is not
                // migrated again.
                settings.TestSettings.Remove(kv.Key);
            }

            System.Console.WriteLine("[Migrate] TestSettings: 옛 키 " + oldKeys.Count + "개 → 새 키 "
                + migrated + "개 생성" + (orphaned > 0 ? ", 보존 " + orphaned + "개" : "")
                + " (측정 결과는 귀속 불명이라 이월하지 않음)");

            // Saved only when at least one two-part key was found, thanks to the early returns
            // above.
            ConfigManager.Instance.Save();
        }

        /// <summary>
        /// Yields groups lazily in the fixed order Source, Measure, Limit, only those whose
        /// category list contains the category.
        /// </summary>
        private IEnumerable<string> GroupsForCategory(string category)
        {
            foreach (string group in new[] { "Source", "Measure", "Limit" })
            {
                if (CategoriesForGroup(group).Contains(category))
                    yield return group;
            }
        }

        /// <summary>
        /// Copies the listed settings and gives Points a new list, using an empty list when the
        /// source is null. Fields not listed, such as Results and PointDelays, are left as a new
        /// TestConfig holds them, so migrated configs carry no measurement results.
        /// </summary>
        private static TestConfig CloneTestSettings(TestConfig s)
        {
            return new TestConfig
            {
                StableDelay = s.StableDelay,
                SamplingDelay = s.SamplingDelay,
                AverageCount = s.AverageCount,
                TolerancePercent = s.TolerancePercent,
                ToleranceOffset = s.ToleranceOffset,
                PointCount = s.PointCount,
                Points = new List<string>(s.Points ?? new List<string>()),
                CustomStart = s.CustomStart,
                CustomEnd = s.CustomEnd,
                PointsAreCustom = s.PointsAreCustom
            };
        }

        
        /// <summary>
        /// Parses a range name such as "200mV" into volts or amps: 200 × 1e-3 = 0.2. Null, empty or
        /// unparsable text gives 0.0.
        /// </summary>
        private static double RangeMagnitude(string range)
        {
            if (string.IsNullOrEmpty(range)) return 0.0;

            string r = range.Trim();
            // Order matters: "mV" must be tried before "V", and the prefixed amp units before "A".
            // Otherwise "100mA" would match "A", leave "100m", fail to parse and return 0. Number
            // parsing uses the current culture.
            var suffixes = new[] { ("mV", 1e-3), ("pA", 1e-12), ("nA", 1e-9), ("uA", 1e-6),
                                   ("mA", 1e-3), ("V", 1.0), ("A", 1.0) };

            foreach (var (suffix, mult) in suffixes)
            {
                if (r.EndsWith(suffix))
                {
                    string numPart = r.Substring(0, r.Length - suffix.Length);
                    return double.TryParse(numPart, out double n) ? n * mult : 0.0;
                }
            }
            // A name with no known suffix is parsed as a bare number.
            return double.TryParse(r, out double bare) ? bare : 0.0;
        }


        private bool CustomTestMode
        {
            // False when the checkbox does not exist, so default mode is assumed.
            get { return MeasureTestSoftwareCheckBox != null && MeasureTestSoftwareCheckBox.Checked; }
        }

        /// <summary>
        /// Symmetric span from -magnitude to +magnitude; "1V" with 5 points gives -1, -0.5, 0, 0.5,
        /// 1.
        /// </summary>
        private static List<string> AutoFillPoints(string range, int count)
        {
            double mag = RangeMagnitude(range);
            return AutoFillPointsBetween(-mag, mag, count);
        }

        private static List<string> AutoFillPointsBetween(double start, double end, int count)
        {
            // A count below 2 is raised to 2, so the divisor n - 1 is never zero and both
            // endpoints are always included.
            int n = count < 2 ? 2 : count;
            var list = new List<string>();
            for (int i = 0; i < n; i++)
            {
                double v = start + (end - start) * i / (n - 1);
                // Exact zero is written "0"; other values use six significant digits in the
                // current culture, for example 0.000123456789 becomes "0.000123457".
                list.Add(v == 0.0 ? "0" : v.ToString("G6"));
            }
            return list;
        }

        /// <summary>
        /// Each endpoint falls back independently: a blank or unparsable CustomStart becomes
        /// -magnitude, and a bad CustomEnd becomes +magnitude.
        /// </summary>
        private static void ResolveCustomEndpoints(TestConfig tc, string range, out double start, out double end)
        {
            double mag = RangeMagnitude(range);
            start = double.TryParse(tc.CustomStart, out double s) ? s : -mag;
            end = double.TryParse(tc.CustomEnd, out double e) ? e : mag;
        }

        /// <summary>
        /// Regenerating the points also records which mode produced them and wipes Results and
        /// OverallResult, so any earlier measurements for this config are discarded.
        /// </summary>
        private void FillPointsForMode(TestConfig tc, string range, bool custom)
        {
            if (custom)
            {
                ResolveCustomEndpoints(tc, range, out double s, out double e);
                tc.Points = AutoFillPointsBetween(s, e, tc.PointCount);
            }
            else
            {
                tc.Points = AutoFillPoints(range, tc.PointCount);
            }

            tc.PointsAreCustom = custom;
            tc.Results = new List<TestPointResult>();
            tc.OverallResult = "";
        }

        /// <summary>
        /// Returns the stored config for the key and repairs it. A missing config is created and
        /// stored in settings, but not saved to disk here. PointCount is clamped to at least 2.
        /// Points are regenerated when missing, when their count differs from PointCount, or when
        /// they were made for the other mode, so toggling the mode discards results.
        /// </summary>
        private TestConfig GetOrCreateTestConfig(string group, string category, string range)
        {
            if (settings.TestSettings == null)
                settings.TestSettings = new Dictionary<string, TestConfig>();

            bool custom = CustomTestMode;
            string key = TestKey(group, category, range);
            TestConfig tc;

            if (!settings.TestSettings.TryGetValue(key, out tc))
            {
                tc = new TestConfig();
                FillPointsForMode(tc, range, custom);
                settings.TestSettings[key] = tc;
            }

            // For a fresh config with PointCount 0, FillPointsForMode has already produced 2
            // points; raising PointCount to 2 here makes the count check below agree, so those
            // points are kept.
            if (tc.PointCount < 2) tc.PointCount = 2;

            if (tc.Points == null || tc.Points.Count != tc.PointCount || tc.PointsAreCustom != custom)
                FillPointsForMode(tc, range, custom);

            EnsurePointDelays(tc);
            return tc;
        }

        /// <summary>
        /// Keeps PointDelays index-aligned with Points: missing entries are padded with
        /// StableDelay, or "500" when that is blank, and extra entries are trimmed. Points must
        /// already be non-null.
        /// </summary>
        private static void EnsurePointDelays(TestConfig tc)
        {
            if (tc.PointDelays == null) tc.PointDelays = new List<string>();

            string fill = string.IsNullOrWhiteSpace(tc.StableDelay) ? "500" : tc.StableDelay;
            while (tc.PointDelays.Count < tc.Points.Count) tc.PointDelays.Add(fill);
            if (tc.PointDelays.Count > tc.Points.Count)
                tc.PointDelays.RemoveRange(tc.Points.Count, tc.PointDelays.Count - tc.Points.Count);
        }

        /// <summary>
        /// Result rows are read-only with a slightly grey value cell; input rows stay white and
        /// editable.
        /// </summary>
        private static TestVmRow VmRow(string label, string value, bool isResult)
        {
            return new TestVmRow { Label = label, Value = value,
                Back0 = Color.FromArgb(245, 245, 245),
                Back1 = isResult ? Color.FromArgb(240, 240, 240) : Color.White, ReadOnly = isResult };
        }

        /// <summary>
        /// Setting rows are read-only like results but keep a white value cell.
        /// </summary>
        private static TestVmRow VmSettingRow(string label, string value)
        {
            return new TestVmRow { Label = label, Value = value,
                Back0 = Color.FromArgb(245, 245, 245), Back1 = Color.White, ReadOnly = true };
        }


        /// <summary>
        /// Switches a grid to virtual mode with count rows. Rows are cleared first, header
        /// auto-sizing is replaced by a fixed 64-pixel width, and RowCount is set only after
        /// VirtualMode is on. Invalidate forces the new rows to be painted.
        /// </summary>
        private void EnterVirtual(DataGridView g, int count)
        {
            if (g.VirtualMode) g.RowCount = 0; else g.Rows.Clear();   // Rows 접근 전 VirtualMode 해제(예외 방지)
            g.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;  // 가상 행에서 AutoSize 계산 비활성(큰 행수 성능)
            g.RowHeadersWidth = 64;
            g.VirtualMode = true;
            g.RowCount = count;
            g.Invalidate();
        }

        /// <summary>
        /// Reverses EnterVirtual: RowCount goes to 0 before VirtualMode is turned off, header
        /// auto-sizing is restored, and any materialized rows are cleared.
        /// </summary>
        private void LeaveVirtual(DataGridView g)
        {
            if (g.VirtualMode) { g.RowCount = 0; g.VirtualMode = false; }
            g.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            g.Rows.Clear();
        }


        /// <summary>
        /// The main detail grid renders tests in virtual mode; any other grid gets materialized
        /// rows.
        /// </summary>
        private void RenderTestToGrid2(DataGridView dgv, CalibrationItem item, string group, string category, string range, string title)
        {
            if (dgv == dataGridView2) RenderTestVirtual(dgv, item, group, category, range, title);
            else RenderTestMaterialized(dgv, item, group, category, range, title);
        }
    }
}
