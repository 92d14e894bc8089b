/*
 * Shows one calibration test configuration as label/value rows in a detail grid and writes the
 * user's edits back to the configuration and to `settings`. Rows can be built in two ways.
 * `RenderTestVirtual` fills an in-memory `TestVmRow` list that the `dataGridView2` virtual-mode
 * events read from and write to. `RenderTestMaterialized` builds real `DataGridViewRow` objects
 * and adds them in one batch. Both record the current item, group, category, range and title in
 * shared fields, and every edit path later reads those fields. Edits from either mode go through
 * `ApplyDetailEdit`, which matches on the row label text, so the labels the renderers produce must
 * match the strings the edit methods compare against.
 */
namespace SMU_Auto_Cailbration
{
    using System;
    using System.Windows.Forms;
    using System.Collections.Generic;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using Newtonsoft.Json;
    using System.Reflection;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Drawing;
    using System.IO.Compression;

    public partial class Main : Form
    {
        // ------------------------------------------------------------
        // 가상 모드(VirtualMode) 상세보기/테스트 조회 — 메모리 배열 소스
        // 편집은 행 파괴 없이 CellValuePushed에서 모델로 밀어 넣는다(포커스/IME 유지).
        // ------------------------------------------------------------

        /// <summary>Test 상세(RenderTestVirtual) 행 구성. 라벨은 원본과 1:1 일치.</summary>
        private void RenderTestVirtual(DataGridView dgv, CalibrationItem item, string group, string category, string range, string title)
        {
            // These shared fields tell `ApplyTestEdit` later which configuration to change, so
            // they are set before any row is built; `_currentIsTest` makes `ApplyDetailEdit` send
            // every edit to the test path.
            _currentDetailItem = item;
            _currentIsTest = true;
            _currentTestGroup = group;
            _currentTestCategory = category;
            _currentTestRange = range;
            _currentTestTitle = title;
            _stageRowIdx = -1;
            var vm = new List<TestVmRow>();

            // Changes the first row whose label matches exactly; if the label is absent, nothing
            // happens, so a value for a row that was never added is silently dropped.
            void SetVm(string label, string value)
            {
                var row = vm.FirstOrDefault(x => x.Label == label);
                if (row != null) row.Value = value;
            }

            // Sets both the label and value backgrounds of the first matching row, so the whole
            // row shows one colour.
            void SetVmColor(string label, Color color)
            {
                var row = vm.FirstOrDefault(x => x.Label == label);
                if (row != null) { row.Back0 = color; row.Back1 = color; }
            }

            // With a null item the list stays empty and the grid is still switched to virtual mode
            // with zero rows.
            if (item != null)
            {
                var cfg = GetOrCreateTestConfig(group, category, range);
                string unit = item.UsesVoltageRange ? "V" : "A";

                // Header row carrying the title; it is read-only, so `CellBeginEdit` cancels edits
                // on it.
                vm.Add(new TestVmRow { Label = title, Value = "", Back0 = Color.LightGray, Back1 = Color.White, ReadOnly = true, IsHeader = true });
                // Opposite-range and switch-resistor rows appear only for non-AUX items; their
                // edits go to `settings.FixedRanges` and `settings.SwitchResistors` in
                // `ApplyDetailEdit`.
                if (item.AuxType == null)
                {
                    // 측정방식 설정(고정값): 반대 측정 레인지, 스위치 저항 표시
                    vm.Add(VmSettingRow(OppositeRangeRowLabelOf(item), FixedOppositeRange(item)));
                    var resName = CurrentResistorName(item); // 해당 구간 공급 극성에 따라 Minus/Plus 자동 선택
                    if (resName != null)
                        vm.Add(VmSettingRow(SwitchResistorRowLabel, resName));
                }
                if (IsMotivMeasureItem(item))
                    vm.Add(VmSettingRow("NPLC", GetItemNplc(item)));
                // A limit item shows one shared Delay row here, and the loop below then omits the
                // per-point "Delay n" rows.
                if (item.IsLimit) vm.Add(VmRow("Delay", cfg.StableDelay, false));
                vm.Add(VmRow("Tolerance (%)", cfg.TolerancePercent, false));
                vm.Add(VmRow($"Tolerance Offset ({unit})", cfg.ToleranceOffset, false));
                // Both endpoint rows get a pale yellow value cell; editing either one makes
                // `ApplyTestEdit` recompute the points and rebuild the grid.
                if (CustomTestMode)
                {
                    // 커스텀 테스트 양끝값 표시
                    ResolveCustomEndpoints(cfg, range, out double customStart, out double customEnd);
                    var vmCs = VmRow($"Test Start ({unit})", customStart.ToString("G6"), false);
                    vmCs.Back1 = Color.FromArgb(255, 250, 225);
                    vm.Add(vmCs);
                    var vmCe = VmRow($"Test End ({unit})", customEnd.ToString("G6"), false);
                    vmCe.Back1 = Color.FromArgb(255, 250, 225);
                    vm.Add(vmCe);
                }
                vm.Add(VmRow("Test Point Count", cfg.PointCount.ToString(), false));

                bool readsSmuForTest = item.ReadsSmu;
                string tFunc = item.UsesVoltageRange ? "Voltage" : "Current";
                // Each point adds a block of rows. A plain item that reads the SMU gets Source,
                // Delay, Measure, Real, Allowed and Error rows, so three points give 18 rows.
                // Missing `PointDelays` entries fall back to `StableDelay`.
                for (int i = 0; i < cfg.Points.Count; i++)
                {
                    int n = i + 1;
                    vm.Add(VmRow(TestSourceRowLabel(item, n, tFunc, unit), cfg.Points[i], false));
                    if (!item.IsLimit)
                        vm.Add(VmRow($"Delay {n}", i < cfg.PointDelays.Count ? cfg.PointDelays[i] : cfg.StableDelay, false));
                    if (readsSmuForTest)
                        vm.Add(VmRow(TestMeasureRowLabel(item, n, tFunc, unit), "", true));
                    vm.Add(VmRow(TestRealRowLabel(item, n, unit), "", true));
                    vm.Add(VmRow($"Allowed {n} ({unit})", "", true));
                    vm.Add(VmRow($"Error {n} ({unit})", "", true));
                }

                vm.Add(VmRow("Overall Result", "", true));

                // Saved results are shown only when there is exactly one per point; after the
                // point count changes, old results are hidden instead of being matched to the
                // wrong rows.
                if (cfg.Results != null && cfg.Results.Count == cfg.Points.Count)
                {
                    for (int i = 0; i < cfg.Results.Count; i++)
                    {
                        var r = cfg.Results[i];
                        int n = i + 1;
                        // For AUX items the Reference and Motiv values swap rows, so the
                        // measure row shows Reference and the real row shows Motiv.
                        SetVm(TestMeasureRowLabel(item, n, tFunc, unit), item.AuxType != null ? r.Reference : r.Motiv);
                        SetVm(TestRealRowLabel(item, n, unit), item.AuxType != null ? r.Motiv : r.Reference);
                        SetVm($"Allowed {n} ({unit})", r.Allowed);
                        SetVm($"Error {n} ({unit})", FormatTestErrorPct(r, item));
                        // Pass turns the Error row light green and fail turns it light red.
                        SetVmColor($"Error {n} ({unit})", r.Pass ? Color.FromArgb(200, 255, 200) : Color.FromArgb(255, 200, 200));
                    }
                    SetVm("Overall Result", cfg.OverallResult ?? "");
                }
            }

            // The list must be stored in `_mainVm` before the grid is told its row count, because
            // the virtual-mode handlers read `_mainVm` whenever they need a cell.
            _mainVm = vm;
            EnterVirtual(dgv, vm.Count);
        }

        /// <summary>
        /// Column 0 always shows the label and any other column shows the value; out-of-range rows
        /// are ignored because the grid can ask for rows while the list is being replaced.
        /// </summary>
        private void dataGridView2_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            var vm = _mainVm;
            if (vm == null || e.RowIndex < 0 || e.RowIndex >= vm.Count) return;
            e.Value = e.ColumnIndex == 0 ? vm[e.RowIndex].Label : vm[e.RowIndex].Value;
        }

        /// <summary>
        /// Only value-column edits on writable rows are kept. The row model is updated first, so
        /// the next `CellValueNeeded` shows the new text, and then the edit is applied to the
        /// configuration.
        /// </summary>
        private void dataGridView2_CellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            var vm = _mainVm;
            if (vm == null || e.RowIndex < 0 || e.RowIndex >= vm.Count) return;
            if (e.ColumnIndex != 1 || vm[e.RowIndex].ReadOnly) return;
            string val = e.Value?.ToString() ?? "";
            vm[e.RowIndex].Value = val;
            ApplyDetailEdit(_currentDetailItem, vm[e.RowIndex].Label, val);
        }

        /// <summary>
        /// Supplies colours from the row model, because virtual rows have no per-cell styles of
        /// their own.
        /// </summary>
        private void dataGridView2_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            var vm = _mainVm;
            if (vm == null || e.RowIndex < 0 || e.RowIndex >= vm.Count) return;
            e.CellStyle.BackColor = e.ColumnIndex == 0 ? vm[e.RowIndex].Back0 : vm[e.RowIndex].Back1;
        }

        /// <summary>
        /// Cancelling here stops the editor from opening on read-only model rows, such as the
        /// header and result rows.
        /// </summary>
        private void dataGridView2_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            var vm = _mainVm;
            if (vm == null || e.RowIndex < 0 || e.RowIndex >= vm.Count) return;
            if (vm[e.RowIndex].ReadOnly) e.Cancel = true;
        }

        /// <summary>
        /// Draws the 1-based row number into the row-header area after each row is painted; for
        /// example, the fourth row (index 3) shows "4".
        /// </summary>
        private void dataGridView2_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            var vm = _mainVm;
            if (vm == null || e.RowIndex < 0 || e.RowIndex >= vm.Count) return;
            var head = dataGridView2.RowHeadersDefaultCellStyle;
            var headerBounds = new Rectangle(e.RowBounds.Left, e.RowBounds.Top,
                dataGridView2.RowHeadersWidth, e.RowBounds.Height);
            TextRenderer.DrawText(e.Graphics, (e.RowIndex + 1).ToString(),
                head.Font ?? dataGridView2.Font, headerBounds,
                head.ForeColor.IsEmpty ? dataGridView2.ForeColor : head.ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }

        // ------------------------------------------------------------
        // 상세보기 화면 렌더링 (Calibration 탭 DataGrid_Detail)
        //  - 프로그래밍 방식으로 행을 구성해 Grid_Detail에 표시
        // ------------------------------------------------------------
        private void RenderTestMaterialized(DataGridView dgv, CalibrationItem item,
            string group, string category, string range, string title)
        {
            // Rows are cleared first, so a null item leaves an empty grid. The shared edit state
            // is updated only when the target is `dataGridView2`, so rendering into another grid
            // does not redirect edits.
            dgv.Rows.Clear();
            if (dgv == dataGridView2)
            {
                _currentDetailItem = item;
                _currentIsTest = true;
                _currentTestGroup = group;
                _currentTestCategory = category;
                _currentTestRange = range;
                _currentTestTitle = title;
                _stageRowIdx = -1;
            }
            if (item == null) return;

            var cfg = GetOrCreateTestConfig(group, category, range);
            string unit = item.UsesVoltageRange ? "V" : "A";

            // `EndUpdate` sits in `finally`, so it runs even if building a row throws partway.
            dgv.BeginUpdate();
            try
            {
                var rows = new List<DataGridViewRow>();
                // Pre-incremented for each row, so header numbers start at 1 and follow the order
                // rows are added.
                int counter = 0;

                // 타이틀 (읽기 전용)
                var trTitle = (DataGridViewRow)dgv.RowTemplate.Clone();
                // The cloned template gets cells created from `dgv`, so the row has one cell per
                // grid column before the values are set.
                trTitle.CreateCells(dgv);
                trTitle.Cells[0].Value = title;
                trTitle.Cells[1].Value = "";
                trTitle.Tag = item;
                trTitle.Cells[0].Style.BackColor = Color.LightGray;
                trTitle.ReadOnly = true;
                trTitle.HeaderCell.Value = (++counter).ToString();
                rows.Add(trTitle);

                if (item.AuxType == null)
                {
                    // 측정방식 설정(고정값): 반대 측정 레인지, 스위치 저항 표시
                    rows.Add(BuildTestSettingRow(dgv, OppositeRangeRowLabelOf(item), FixedOppositeRange(item), ++counter));
                    var resName = CurrentResistorName(item); // 해당 구간 공급 극성에 따라 Minus/Plus 자동 선택
                    if (resName != null)
                        rows.Add(BuildTestSettingRow(dgv, SwitchResistorRowLabel, resName, ++counter));
                }
                if (IsMotivMeasureItem(item))
                    rows.Add(BuildTestSettingRow(dgv, "NPLC", GetItemNplc(item), ++counter));
                if (item.IsLimit)
                    rows.Add(BuildTestRow(dgv, "Delay", cfg.StableDelay, false, ++counter));
                rows.Add(BuildTestRow(dgv, "Tolerance (%)", cfg.TolerancePercent, false, ++counter));
                rows.Add(BuildTestRow(dgv, $"Tolerance Offset ({unit})", cfg.ToleranceOffset, false, ++counter));
                if (CustomTestMode)
                {
                    // 커스텀 테스트 양끝값 표시
                    ResolveCustomEndpoints(cfg, range, out double customStart, out double customEnd);
                    var trCs = BuildTestRow(dgv, $"Test Start ({unit})", customStart.ToString("G6"), false, ++counter);
                    var trCe = BuildTestRow(dgv, $"Test End ({unit})", customEnd.ToString("G6"), false, ++counter);
                    trCs.Cells[1].Style.BackColor = Color.FromArgb(255, 250, 225);
                    trCe.Cells[1].Style.BackColor = Color.FromArgb(255, 250, 225);
                    rows.Add(trCs);
                    rows.Add(trCe);
                }
                rows.Add(BuildTestRow(dgv, "Test Point Count", cfg.PointCount.ToString(), false, ++counter));

                bool readsSmu = item.ReadsSmu;
                string func = item.UsesVoltageRange ? "Voltage" : "Current";
                for (int i = 0; i < cfg.Points.Count; i++)
                {
                    int n = i + 1;
                    rows.Add(BuildTestRow(dgv, TestSourceRowLabel(item, n, func, unit), cfg.Points[i], false, ++counter));
                    // LIMIT 항목은 포인트 딜레이가 Delay 행과 중복이므로 표시하지 않는다
                    if (!item.IsLimit)
                        rows.Add(BuildTestRow(dgv, $"Delay {n}", i < cfg.PointDelays.Count ? cfg.PointDelays[i] : cfg.StableDelay, false, ++counter));
                    if (readsSmu)
                        rows.Add(BuildTestRow(dgv, TestMeasureRowLabel(item, n, func, unit), "", true, ++counter));
                    rows.Add(BuildTestRow(dgv, TestRealRowLabel(item, n, unit), "", true, ++counter));
                    rows.Add(BuildTestRow(dgv, $"Allowed {n} ({unit})", "", true, ++counter));
                    rows.Add(BuildTestRow(dgv, $"Error {n} ({unit})", "", true, ++counter));
                }

                rows.Add(BuildTestRow(dgv, "Overall Result", "", true, ++counter));

                // All rows are added in one call. The saved results below are written afterwards,
                // because `SetTestCellByLabel` and `SetTestRowColor` take the grid and a label, so
                // their target rows must already be in it.
                dgv.Rows.AddRange(rows.ToArray());

                // 저장된 측정 결과 표시
                if (cfg.Results != null && cfg.Results.Count == cfg.Points.Count)
                {
                    for (int i = 0; i < cfg.Results.Count; i++)
                    {
                        var r = cfg.Results[i];
                        int n = i + 1;
                        // AUX 항목은 측정/실측 행에 표시되는 Motiv/Reference 값이 서로 바뀐다.
                        SetTestCellByLabel(dgv, TestMeasureRowLabel(item, n, func, unit),
                            item.AuxType != null ? r.Reference : r.Motiv);
                        SetTestCellByLabel(dgv, TestRealRowLabel(item, n, unit),
                            item.AuxType != null ? r.Motiv : r.Reference);
                        SetTestCellByLabel(dgv, $"Allowed {n} ({unit})", r.Allowed);
                        SetTestCellByLabel(dgv, $"Error {n} ({unit})", FormatTestErrorPct(r, item));
                        SetTestRowColor(dgv, $"Error {n} ({unit})", r.Pass ? Color.FromArgb(200, 255, 200) : Color.FromArgb(255, 200, 200));
                    }
                    SetTestCellByLabel(dgv, "Overall Result", cfg.OverallResult ?? "");
                }
            }
            finally
            {
                dgv.EndUpdate();
            }
        }

        /// <summary>
        /// 폼의 DataGridView 컬럼과 호환되는 새 행 인스턴스를 만든다.
        /// </summary>
        private DataGridViewRow NewTestRow(DataGridView dgv)
        {
            // Cloning `RowTemplate` keeps the grid's default row settings, and `CreateCells` makes
            // the cells fit this grid's columns, so the row can be added to `dgv` without a column
            // mismatch.
            var row = (DataGridViewRow)dgv.RowTemplate.Clone();
            row.CreateCells(dgv);
            return row;
        }

        /// <summary>빌드(추가전용) 경로용 테스트 행</summary>
        private DataGridViewRow BuildTestRow(DataGridView dgv, string label, string value, bool isResult, int number)
        {
            // An `isResult` row gets a grey, read-only value cell, while input rows get a white,
            // editable one. The label cell is always light grey.
            var row = NewTestRow(dgv);
            row.Cells[0].Value = label;
            row.Cells[1].Value = value;
            row.Cells[0].Style.BackColor = Color.FromArgb(245, 245, 245);
            row.Cells[1].Style.BackColor = isResult ? Color.FromArgb(240, 240, 240) : Color.White;
            row.Cells[1].ReadOnly = isResult;
            row.HeaderCell.Value = number.ToString();
            return row;
        }

        /// <summary>빌드(추가전용) 경로용 측정방식 설정 행 (읽기 전용)</summary>
        private DataGridViewRow BuildTestSettingRow(DataGridView dgv, string label, string value, int number)
        {
            // The value is always read-only, so these fixed setting values cannot be edited from
            // this row.
            var row = NewTestRow(dgv);
            row.Cells[0].Value = label;
            row.Cells[1].Value = value;
            row.Cells[0].Style.BackColor = Color.FromArgb(245, 245, 245);
            row.Cells[1].Style.BackColor = Color.White;
            row.Cells[1].ReadOnly = true;
            row.HeaderCell.Value = number.ToString();
            return row;
        }

        /// <summary>상세 그리드에 읽기/쓰기 행 1개 추가 (번호 자동부여)</summary>
        private int AddItemRow2(DataGridView dgv, string label, string value, bool isResult, ref int counter)
        {
            // Adds a row straight to the grid rather than to a batch, and returns its index. The
            // counter is incremented before use, so starting from 0 the first row is numbered "1"
            // and the caller's counter ends on the last number used.
            int idx = dgv.Rows.Add();
            dgv.Rows[idx].Cells[0].Value = label;
            dgv.Rows[idx].Cells[1].Value = value;
            dgv.Rows[idx].Cells[0].Style.BackColor = Color.FromArgb(245, 245, 245);
            dgv.Rows[idx].Cells[1].Style.BackColor = isResult ? Color.FromArgb(240, 240, 240) : Color.White;
            dgv.Rows[idx].Cells[1].ReadOnly = isResult;
            dgv.Rows[idx].HeaderCell.Value = (++counter).ToString();
            return idx;
        }

        // ------------------------------------------------------------
        // 상세보기 편집 적용: DataGrid_Detail 의 라벨을 읽어
        // 공통 설정(StableDelay/SamplingDelay/AverageCount) 또는
        // 항목별 DAC 설정(TargetDac1/TargetDac2)에 반영한다.
        // ------------------------------------------------------------
        private string ResultStr(double v) => v == 0 ? "" : v.ToString("F18"); // 소수점 18자리 (X000.123456789012345678)

        /// <summary>
        /// 상세보기에서 셀 값이 변경되었을 때 해당 설정값을 갱신한다.
        /// </summary>
        private void dataGridView2_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // In virtual mode the same edit has already been applied by `CellValuePushed`, so
            // returning here stops it from being applied twice.
            if (dataGridView2.VirtualMode) return; // 가상 모드: 편집은 CellValuePushed에서 처리
            if (_currentDetailItem == null) return;
            if (e.ColumnIndex != 1 || e.RowIndex < 0) return;

            // Label and value are read from the grid's own cells because in this mode the rows are
            // real objects; a null cell value becomes an empty string.
            string label = dataGridView2.Rows[e.RowIndex].Cells[0].Value?.ToString() ?? "";
            string val = dataGridView2.Rows[e.RowIndex].Cells[1].Value?.ToString() ?? "";

            ApplyDetailEdit(_currentDetailItem, label, val);
        }

        /// <summary>
        /// Test 상세(Test 버튼) 편집 적용.
        /// 라벨에 붙은 단위로 Voltage(V)/Current(A) 테스트를 구분한다.
        /// </summary>
        private void ApplyTestEdit(string label, string val)
        {
            // Without a current group, category and range there is no configuration to change, so
            // the edit is dropped.
            if (_currentTestGroup == null || _currentTestCategory == null || _currentTestRange == null)
                return;
            var cfg = GetOrCreateTestConfig(_currentTestGroup, _currentTestCategory, _currentTestRange);
            // With no current item the unit falls back to "A", which changes the exact label
            // strings compared below.
            string unit = _currentDetailItem != null && _currentDetailItem.UsesVoltageRange ? "V" : "A";

            // Exact labels are checked first. Plain "Delay" is handled here, so it never reaches
            // the "Delay " prefix check, which needs a trailing space and a number.
            switch (label)
            {
                case "Delay":
                    cfg.StableDelay = val;
                    return;
                case "Tolerance (%)":
                    cfg.TolerancePercent = val;
                    return;
            }
            // "Delay 3" gives index 3 and writes `PointDelays[2]`; a non-number, 0, or an index
            // past the list is ignored.
            if (label.StartsWith("Delay "))
            {
                var dix = label.Substring("Delay ".Length).Trim();
                if (int.TryParse(dix, out int didx) && didx >= 1 && didx <= cfg.PointDelays.Count)
                    cfg.PointDelays[didx - 1] = val;
                return;
            }

            // These labels are rebuilt with the current unit, so they match only the rows rendered
            // for the same voltage or current item.
            if (label == $"Tolerance Offset ({unit})")
            {
                cfg.ToleranceOffset = val;
            }
            else if (CustomTestMode && (label == $"Test Start ({unit})" || label == $"Test End ({unit})"))
            {
                // 커스텀 테스트 양끝값 — 변경 후 측정점을 다시 계산
                if (label == $"Test Start ({unit})") cfg.CustomStart = val; else cfg.CustomEnd = val;
                // The points are recalculated from the new endpoints, and the rebuild is queued
                // with `BeginInvoke`, so the grid is not rebuilt while the edit event that called
                // this is still running.
                FillPointsForMode(cfg, _currentTestRange, true);
                BeginInvoke(new MethodInvoker(() =>
                    RenderTestToGrid2(dataGridView2, _currentDetailItem,
                        _currentTestGroup, _currentTestCategory, _currentTestRange, _currentTestTitle)));
            }
            else if (label == "Test Point Count")
            {
                int cnt;
                if (int.TryParse(val, out cnt))
                {
                    // Fewer than two points is raised to two, so "1" or "-5" becomes 2; text that
                    // does not parse leaves the count and grid unchanged.
                    if (cnt < 2) cnt = 2;
                    cfg.PointCount = cnt;
                    // The number of point rows changes with the count, so after the points are
                    // refilled the grid is rebuilt later, outside the current event.
                    FillPointsForMode(cfg, _currentTestRange, CustomTestMode);
                    // 측정점 개수 변경 시 행 구성이 달라지므로 다시 렌더링
                    BeginInvoke(new MethodInvoker(() =>
                        RenderTestToGrid2(dataGridView2, _currentDetailItem,
                            _currentTestGroup, _currentTestCategory, _currentTestRange, _currentTestTitle)));
                }
            }
            else
            {
                // 그 외 "<Function> Source <N> (<Unit>)" 형태의 테스트 포인트 행
                string func = _currentDetailItem != null && _currentDetailItem.UsesVoltageRange ? "Voltage" : "Current";
                // The expected prefix depends on the item kind. A limit item uses "Voltage High
                // Limit " or "... Low Limit ", an AUX item uses "SMU Voltage Source ", and any
                // other item uses "Voltage Source Step ", with "Current" instead for current
                // items.
                string src;
                if (_currentDetailItem != null && _currentDetailItem.IsLimit)
                    src = $"{func} {(_currentDetailItem.IsHighLimit ? "High" : "Low")} Limit ";
                else if (_currentDetailItem != null && _currentDetailItem.AuxType != null)
                    src = "SMU " + func + " Source ";
                else
                    src = func + " Source Step ";
                string suffix = $" ({unit})";
                // For "Current Source Step 2 (A)" the prefix is "Current Source Step " and the
                // suffix is " (A)". The middle "2" parses to 2, so `Points[1]` is set; labels that
                // do not match or indices outside 1..count change nothing.
                if (label.StartsWith(src) && label.EndsWith(suffix))
                {
                    string midIdx = label.Substring(src.Length, label.Length - src.Length - suffix.Length).Trim();
                    int pidx;
                    if (int.TryParse(midIdx, out pidx) && pidx >= 1 && pidx <= cfg.Points.Count)
                        cfg.Points[pidx - 1] = val;
                }
            }
        }

        /// <summary>
        /// Test-mode edits go only to the test configuration. Every other edit is matched first
        /// against the shared setting-row labels and then against item-specific rows.
        /// </summary>
        private void ApplyDetailEdit(CalibrationItem item, string label, string val)
        {
            if (_currentIsTest) { ApplyTestEdit(label, val); return; }
            // The opposite-range value is stored under a key made from the item's fixed-range key
            // and range name; the dictionary is created on first use.
            if (label == OppositeRangeRowLabelOf(item))
            {
                // 반대 측정 레인지(고유값 — 여러 레인지/소스에 공유)
                if (settings.FixedRanges == null) settings.FixedRanges = new Dictionary<string, string>();
                settings.FixedRanges[FixedRangeConfigKey(FixedRangeKeyOf(item), item.RangeName)] = val;
            }
            else if (label == SwitchResistorRowLabel)
            {
                // 스위치 강제방전 저항 설정 저장
                GroupAndCategoryOf(item.Category, out string group, out string categoryKey);
                if (settings.SwitchResistors == null) settings.SwitchResistors = new Dictionary<string, string>();
                settings.SwitchResistors[ResistorConfigKey(group, categoryKey, item.RangeName)] = val;
            }
            else if (label == DmmAverageFilterRowLabel)
            {
                // DMM 평균 필터(ON/OFF) 설정 저장
                if (settings.DmmAverageFilter == null) settings.DmmAverageFilter = new Dictionary<string, string>();
                // The average and median filter values are stored under the same per-item key, in
                // separate dictionaries.
                settings.DmmAverageFilter[Dmm6517FilterKey(item)] = val;
            }
            else if (label == DmmMedianFilterRowLabel)
            {
                if (settings.DmmMedianFilter == null) settings.DmmMedianFilter = new Dictionary<string, string>();
                settings.DmmMedianFilter[Dmm6517FilterKey(item)] = val;
            }
            else
            {
                // For AUX items only the two Source rows are handled here; any other label falls
                // through to the common rows below.
                if (item.AuxType != null)
                {
                    // AUX 행은 항목별 독립 편집
                    string func = AuxQuantity(item.AuxType);
                    // Only "VAux" uses volts; every other AUX type uses amps, so the label must
                    // carry the matching unit to match.
                    string unit = item.AuxType == "VAux" ? "V" : "A";

                    if (label == "SMU " + func + " Source 1 (" + unit + ")")
                    {
                        item.TargetDac1 = val;
                        SaveAuxTarget(item, nameof(item.TargetDac1), val);
                        return;
                    }
                    if (label == "SMU " + func + " Source 2 (" + unit + ")")
                    {
                        item.TargetDac2 = val;
                        SaveAuxTarget(item, nameof(item.TargetDac2), val);
                        return;
                    }
                }
                else
                {
                    // 아이템별 편집 가능 행
                    string func = item.UsesVoltageRange ? "Voltage" : "Current";
                    string unit = item.UsesVoltageRange ? "V" : "A";

                    if (item.IsLimit)
                    {
                        // `nameof(item.LimitStep)` passes "LimitStep", which is the label
                        // `SaveItemFieldToConfig` maps to its LimitStep field. The two limit
                        // points are saved under the "DAC Source 1/2" field mapping.
                        if (label == LimitStepLabel(item)) { item.LimitStep = val; SaveItemFieldToConfig(item, nameof(item.LimitStep), val); return; }
                        if (label == LimitPointLabel(item, 1)) { item.TargetDac1 = val; SaveItemFieldToConfig(item, "DAC Source 1", val); return; }
                        if (label == LimitPointLabel(item, 2)) { item.TargetDac2 = val; SaveItemFieldToConfig(item, "DAC Source 2", val); return; }
                    }
                    if (label == func + " Source Step 1 (" + unit + ")")
                    { item.TargetDac1 = val; SaveItemFieldToConfig(item, "DAC Source 1", val); return; }
                    if (label == func + " Source Step 2 (" + unit + ")")
                    { item.TargetDac2 = val; SaveItemFieldToConfig(item, "DAC Source 2", val); return; }

                    // ---- 전류 ± 연장 레벨 ----
                    if (item.UsesPlusMinusExtension)
                    {
                        // Numbered level labels such as "Plus2 Delay 1" are tried first; if that
                        // call returns false, the unnumbered base-level labels below are checked.
                        if (TryApplyExtraLevelEdit(item, label, val)) return; // ±1번은 하위에서 처리

                        // 같은 기준값 하에서 -1번/+1번을 따로 편집할 수 있다(각자 독립). 라벨/접두어/필드 모두 각자 고유.
                        if (label == "Minus Reference Value (A)") { item.MinusRef = val; SaveItemFieldToConfig(item, label, val); return; }
                        if (label == "Plus Reference Value (A)") { item.PlusRef = val; SaveItemFieldToConfig(item, label, val); return; }

                        if (label == "Minus Current Source Step 1 (A)") { item.MinusTargetDac1 = val; SaveItemFieldToConfig(item, label, val); return; }
                        if (label == "Minus Current Source Step 2 (A)") { item.MinusTargetDac2 = val; SaveItemFieldToConfig(item, label, val); return; }
                        // If the text does not parse as an integer, the item keeps its old delay,
                        // but the raw text is still saved to the configuration.
                        if (label == "Minus Delay 1") { int v; if (int.TryParse(val, out v)) item.MinusSourceDelay = v; SaveItemFieldToConfig(item, label, val); return; }
                        if (label == "Minus Delay 2") { int v; if (int.TryParse(val, out v)) item.MinusSourceDelay2 = v; SaveItemFieldToConfig(item, label, val); return; }

                        if (label == "Plus Current Source Step 1 (A)") { item.PlusTargetDac1 = val; SaveItemFieldToConfig(item, label, val); return; }
                        if (label == "Plus Current Source Step 2 (A)") { item.PlusTargetDac2 = val; SaveItemFieldToConfig(item, label, val); return; }
                        if (label == "Plus Delay 1") { int v; if (int.TryParse(val, out v)) item.PlusSourceDelay = v; SaveItemFieldToConfig(item, label, val); return; }
                        if (label == "Plus Delay 2") { int v; if (int.TryParse(val, out v)) item.PlusSourceDelay2 = v; SaveItemFieldToConfig(item, label, val); return; }
                    }
                }

                // 공통 행
                switch (label)
                {
                    case "Delay":
                    case "Delay 1": { int v; if (int.TryParse(val, out v)) item.SourceDelay = v; break; }
                    case "Delay 2": { int v; if (int.TryParse(val, out v)) item.SourceDelay2 = v; break; }
                    case "Sampling Delay": { int v; if (int.TryParse(val, out v)) item.SamplingDelay = v; break; }
                    case "Average Count": { int v; if (int.TryParse(val, out v)) item.AverageCount = v; break; }
                    case "NPLC": break; // 항목 값은 바꾸지 않고 설정에만 저장
                    case "DAC Source 1": item.TargetDac1 = val; break;
                    case "DAC Source 2": item.TargetDac2 = val; break;
                    default: return;
                }
                SaveItemFieldToConfig(item, label, val); // 편집값을 설정(settings)에 반영
            }
        }

        /// <summary>AUX 편집값을 settings.AuxSettings 에 저장한다.
        /// 해당 레인지 설정이 없으면 아무 동작도 하지 않는다.</summary>
        private void SaveAuxTarget(CalibrationItem item, string field, string val)
        {
            // Nothing is created when the range has no AUX entry, so edits for unknown ranges are
            // not stored in settings.
            if (settings.AuxSettings == null || item.RangeName == null) return;
            if (!settings.AuxSettings.ContainsKey(item.RangeName)) return;
            var cfg = settings.AuxSettings[item.RangeName];
            // The property is looked up by name, so "TargetDac1" sets the property of that name on
            // the range's AUX configuration; a missing or read-only property is skipped.
            var p = cfg.GetType().GetProperty(field);
            if (p != null && p.CanWrite) p.SetValue(cfg, val);
        }

        private void SaveItemFieldToConfig(CalibrationItem item, string label, string val)
        {
            // Maps a display label to a configuration field name, then writes the raw string value
            // through reflection; labels not in the map are not saved.
            if (item.RangeName == null) return;
            string field;

            switch (label)
            {
                case "Delay": case "Delay 1": field = "StableDelay"; break;
                case "Delay 2": field = "StableDelay2"; break;
                case "Sampling Delay": field = "SamplingDelay"; break;
                case "Average Count": field = "AverageCount"; break;
                case "NPLC": field = "Nplc"; break;
                case "DAC Source 1": field = "TargetDac1"; break;
                case "DAC Source 2": field = "TargetDac2"; break;
                case "LimitStep": field = "LimitStep"; break;

                // ± 연장 레벨
                case "Minus Reference Value (A)": field = "MinusRef"; break;
                case "Plus Reference Value (A)": field = "PlusRef"; break;
                case "Minus Current Source Step 1 (A)": field = "Minus_TargetDac1"; break;
                case "Minus Current Source Step 2 (A)": field = "Minus_TargetDac2"; break;
                case "Minus Delay 1": field = "Minus_StableDelay"; break;
                case "Minus Delay 2": field = "Minus_StableDelay2"; break;
                case "Plus Current Source Step 1 (A)": field = "Plus_TargetDac1"; break;
                case "Plus Current Source Step 2 (A)": field = "Plus_TargetDac2"; break;
                case "Plus Delay 1": field = "Plus_StableDelay"; break;
                case "Plus Delay 2": field = "Plus_StableDelay2"; break;

                default: return;
            }

            // AUX items use the bare field name on their AUX range entry. Other items use the
            // category prefix joined with an underscore, such as prefix + "_TargetDac1".
            if (item.AuxType != null)
            {
                // AUX 항목: settings.AuxSettings 의 해당 속성에 Reflection으로 저장
                if (settings.AuxSettings != null && settings.AuxSettings.ContainsKey(item.RangeName))
                {
                    var cfg = settings.AuxSettings[item.RangeName];
                    var p = cfg.GetType().GetProperty(field);

                    if (p != null && p.CanWrite) p.SetValue(cfg, val);
                }
            }
            else
            {
                // A missing range entry or a category with no prefix means nothing is saved; the
                // in-memory item has already been changed by the caller.
                if (!settings.CalSettings.ContainsKey(item.RangeName)) return;

                string cfgPrefix = ConfigPrefix(item.Category);
                if (cfgPrefix == null) return;
                RangeConfig cfg = settings.CalSettings[item.RangeName];
                PropertyInfo p = cfg.GetType().GetProperty(cfgPrefix + "_" + field);
                if (p != null && p.CanWrite) p.SetValue(cfg, val);
            }
        }

        /// <summary>숫자가 붙은 레벨별 편집 라벨("Minus2 Reference Value (A)" 등)을 처리. 처리했으면 true.</summary>
        private bool TryApplyExtraLevelEdit(CalibrationItem item, string label, string val)
        {
            // Handles labels of the form "<Minus|Plus><level> <field>". Returning false tells
            // `ApplyDetailEdit` to keep trying its other labels.
            if (string.IsNullOrEmpty(label)) return false;
            int sp = label.IndexOf(' ');
            if (sp <= 0) return false;
            // For "Minus2 Reference Value (A)", the first space is at index 6, so the head is
            // "Minus2".
            string head = label.Substring(0, sp); // "Minus2" / "Plus3"
            bool isMinus;
            if (head.StartsWith("Minus")) isMinus = true;
            else if (head.StartsWith("Plus")) isMinus = false;
            else return false;

            // The numeric part is what follows the five letters of "Minus" or the four of "Plus";
            // "Minus2" gives "2", and "Minus" alone gives an empty string.
            string numStr = head.Substring(isMinus ? 5 : 4);
            if (numStr.Length == 0) return false; // 숫자 없는 -Ref/+Ref (항목 전용)
            int level;
            if (!int.TryParse(numStr, out level)) return false;
            // Only an existing level can be edited; a parsed level that is not in `ExtraLevels`
            // returns false.
            var ext = item.ExtraLevels.FirstOrDefault(x => x.Level == level);
            if (ext == null) return false;

            // The text after the first space picks the field; for the example above it is
            // "Reference Value (A)".
            string which = label.Substring(sp + 1);
            string prefix = isMinus ? "Minus" : "Plus";
            switch (which)
            {
                // Every handled field returns true after saving. The delay cases store the raw
                // text even when it is not an integer, and in that case leave the level's numeric
                // delay unchanged.
                case "Reference Value (A)":             if (isMinus) ext.MinusRef = val;       else ext.PlusRef = val;       SaveExtraLevelFieldToConfig(item, level, isMinus ? "MinusRef" : "PlusRef", val); return true;
                case "Current Source Step 1 (A)":       if (isMinus) ext.MinusTargetDac1 = val; else ext.PlusTargetDac1 = val; SaveExtraLevelFieldToConfig(item, level, prefix + "_TargetDac1", val); return true;
                case "Current Source Step 2 (A)":       if (isMinus) ext.MinusTargetDac2 = val; else ext.PlusTargetDac2 = val; SaveExtraLevelFieldToConfig(item, level, prefix + "_TargetDac2", val); return true;
                case "Delay 1": { int v; if (int.TryParse(val, out v)) { if (isMinus) ext.MinusSourceDelay = v; else ext.PlusSourceDelay = v; } SaveExtraLevelFieldToConfig(item, level, prefix + "_StableDelay", val); return true; }
                case "Delay 2": { int v; if (int.TryParse(val, out v)) { if (isMinus) ext.MinusSourceDelay2 = v; else ext.PlusSourceDelay2 = v; } SaveExtraLevelFieldToConfig(item, level, prefix + "_StableDelay2", val); return true; }
            }
            // An unknown field name after a valid level prefix is not handled.
            return false;
        }
    }
}
