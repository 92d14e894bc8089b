/*
 * Connects the form to its instruments (the SMU over TCP, the switch unit, the GPIB meters and the
 * temperature/humidity sensor), shows device identity read back from the SMU, and wires up the
 * calibration grids and the tree-builder combos. ConnectionButton_Click acts as a
 * connect/disconnect toggle: it connects the SMU first, reads its identity only if that works,
 * then connects the switch, the GPIB meters and the sensor. Status events from the communication
 * objects may arrive on other threads, so each handler re-posts itself to the UI thread before it
 * touches controls. Raw TCP bytes build up in receiveBuffer and ParseData splits them on newlines
 * into responses. The model read from the SMU drives RefreshTreeBuilderForModel, which rebuilds
 * the combos and prunes labels the tree can no longer hold.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SMU_Auto_Cailbration
{
    public partial class Main : Form
    {
        /// <summary>
        /// Writes one string field of a CC Source or CC Measure extra level into the CalSettings
        /// entry for the item's range, and creates the level entry if it is missing. AUX items,
        /// items with no range name, ranges absent from CalSettings and every other category are
        /// ignored without any error. The field is located by reflection, so field must exactly
        /// match the name of a writable PlusMinusLevelConfig property whose type accepts a string;
        /// any other name does nothing.
        /// </summary>
        private void SaveExtraLevelFieldToConfig(CalibrationItem item, int level,
                                                 string field, string val)
        {
            if (item.RangeName == null || item.AuxType != null) return;
            if (!settings.CalSettings.ContainsKey(item.RangeName)) return;

            RangeConfig r = settings.CalSettings[item.RangeName];
            // Only the two CC categories own extra-level lists. Any other category yields null,
            // and the method returns at the next check.
            System.Collections.Generic.List<PlusMinusLevelConfig> list =
                item.Category == CalCategory.CC_Source ? r.CC_Source_ExtraLevels :
                item.Category == CalCategory.CC_Measure ? r.CC_Measure_ExtraLevels :
                null;
            if (list == null) return;

            PlusMinusLevelConfig cfg =
                System.Linq.Enumerable.FirstOrDefault(list, x => x.Level == level);
            // When no entry exists for this level, a new one is appended to the live RangeConfig
            // list. The change therefore lives in the settings object itself and is not held in a
            // copy.
            if (cfg == null)
            {
                cfg = new PlusMinusLevelConfig { Level = level };
                list.Add(cfg);
            }

            System.Reflection.PropertyInfo pi =
                typeof(PlusMinusLevelConfig).GetProperty(field);
            if (pi != null && pi.CanWrite) pi.SetValue(cfg, val);
        }

        private void EditCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            ApplyEditMode();       // 편집 모드 적용 (공용 함수)
        }

        /// <summary>
        /// One switch for edit mode: it shows or hides the three tree-builder combos and the
        /// New/Delete buttons, and toggles whether dataGridView2 can be edited. Both the checkbox
        /// handler and Main_Load call it, so the UI always matches EditCheckBox.
        /// </summary>
        private void ApplyEditMode()
        {
            bool on = EditCheckBox.Checked;

            // 열 도구상자(Measure_Item / DAC_Type / Range)
            comboBox1.Visible = on;
            comboBox2.Visible = on;
            comboBox3.Visible = on;

            // New / Delete 버튼
            TreeViewAdd.Visible = on;
            TreeViewDelete.Visible = on;

            // DataGridView2 편집 가능 여부
            dataGridView2.ReadOnly = !on;
        }
        /// <summary>CalCategory → Config 접두어</summary>
        private string ConfigPrefix(CalCategory cat)
        {
            // The returned prefix is joined to "_Nplc" in GetItemNplc to find a RangeConfig
            // property by name, so these strings must match those property names character for
            // character. For example, CV_Measure_2P looks up "CV_Measure_2Porbe_Nplc".
            switch (cat)
            {
                case CalCategory.CV_Source_2P:      return "CV_Source_2Porbe";
                case CalCategory.CV_Source_4P:      return "CV_Source_4Porbe";
                case CalCategory.CV_Measure_2P:     return "CV_Measure_2Porbe";
                case CalCategory.CV_Measure_4P:     return "CV_Measure_4Porbe";
                case CalCategory.CC_Low_Limit_2P:   return "CC_Low_Limit_2Porbe";
                case CalCategory.CC_Low_Limit_4P:   return "CC_Low_Limit_4Porbe";
                case CalCategory.CC_High_Limit_2P:  return "CC_High_Limit_2Porbe";
                case CalCategory.CC_High_Limit_4P:  return "CC_High_Limit_4Porbe";
                case CalCategory.CC_Source:         return "CC_Source";
                case CalCategory.CC_Measure:        return "CC_Measure";
                case CalCategory.CV_Low_Limit:      return "CV_Low_Limit";
                case CalCategory.CV_High_Limit:     return "CV_High_Limit";
                default:                            return null;   // AUX 계열은 CalSettings 오버라이드 안 함
            }
        }

        // ── Motiv 측정 항목 여부: CV Measure 2P/4P · CC Measure (AUX 제외) ──
        private static bool IsMotivMeasureItem(CalibrationItem item)
        {
            // True only for non-AUX CV Measure 2P/4P and CC Measure items; every source and limit
            // category returns false.
            if (item == null || item.AuxType != null) return false;
            return item.Category == CalCategory.CV_Measure_2P ||
                   item.Category == CalCategory.CV_Measure_4P ||
                   item.Category == CalCategory.CC_Measure;
        }

        /// <summary>항목 Tag로 범위 기반 Nplc (CalSettings의 RangeConfig 필드) 조회</summary>
        private string GetItemNplc(CalibrationItem item)
        {
            // Returns "1" whenever any step in the chain fails: no item, an AUX item, no range
            // name, no CalSettings or no entry for that range. Callers therefore always receive a
            // usable NPLC string.
            if (item == null || item.AuxType != null || item.RangeName == null) return "1";
            if (settings.CalSettings == null || !settings.CalSettings.TryGetValue(item.RangeName, out var r) || r == null) return "1";
            string prefix = ConfigPrefix(item.Category);
            if (prefix == null) return "1";
            // For a CC_Measure item this reads the property "CC_Measure_Nplc". A missing property,
            // a non-string value or a blank string all fall back to "1".
            var pi = r.GetType().GetProperty(prefix + "_Nplc");
            string val = pi?.GetValue(r) as string;
            return string.IsNullOrWhiteSpace(val) ? "1" : val;
        }


        // ── 1단: 모델 선택 ──
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Picking a group rebuilds comboBox2 from CategoriesForGroup, with "ALL" always first,
            // and empties comboBox3. Choosing "ALL" disables both lower combos because no category
            // or range applies.
            string group = comboBox1.SelectedItem as string;

            comboBox2.Items.Clear();
            comboBox3.Items.Clear();

            if (group == "ALL")
            {
                comboBox2.Enabled = false;
                comboBox3.Enabled = false;
            }
            else
            {
                comboBox2.Enabled = true;
                comboBox3.Enabled = true;
                comboBox2.Items.Add("ALL");
                comboBox2.Items.AddRange(
                    CategoriesForGroup(group).Select(c => Combo2Display(c)).ToArray());
                // Selecting index 0 raises comboBox2's SelectedIndexChanged, which in turn fills
                // comboBox3, so one change of the model cascades through all three combos.
                comboBox2.SelectedIndex = 0;
            }
        }

        // ── 2단: DAC Type → 라벨 자동 채우기 ──
        private void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The display text is turned back into a category key with Combo2Key. An empty key or
            // "ALL" leaves comboBox3 holding only a disabled "ALL"; otherwise it lists "ALL"
            // followed by the ranges for that category.
            string category = Combo2Key(comboBox2.SelectedItem as string);

            comboBox3.Items.Clear();

            if (string.IsNullOrEmpty(category) || category == "ALL")
            {
                comboBox3.Items.Add("ALL");
                comboBox3.SelectedIndex = 0;
                comboBox3.Enabled = false;     // 마스터 ALL은 Range 없음
            }
            else
            {
                comboBox3.Enabled = true;
                comboBox3.Items.Add("ALL");
                comboBox3.Items.AddRange(GetRangesForCombo2(category));
                comboBox3.SelectedIndex = 0;
            }
        }

        private void RefreshTreeBuilderForModel()
        {
            // The guard skips the refresh when the model is read before InitTreeBuilderCombos has
            // filled comboBox1.
            if (comboBox1.Items.Count == 0) return;  // 콤보가 아직 채워지기 전
            comboBox1_SelectedIndexChanged(comboBox1, EventArgs.Empty);  // 콤보1 목록 재구성
            PruneTreeForModel();                                          // 트리 안 이 모델 미지원 라벨 제거
        }

        /// <summary>
        /// The tree has four levels (group → category → range → label). Labels that
        /// IsSupportedForModel rejects are removed, and any parent left empty is removed after
        /// them.
        /// </summary>
        private void PruneTreeForModel()
        {
            treeView1.BeginUpdate();
            try
            {
                // Every level is walked backwards, so RemoveAt only shifts nodes that have already
                // been visited. For example, with labels A and B under one range and only B
                // unsupported, B is removed and the range stays; if A is unsupported as well, the
                // range, and then perhaps its category and group, go too.
                for (int i = treeView1.Nodes.Count - 1; i >= 0; i--)          // 그룹
                {
                    TreeNode grp = treeView1.Nodes[i];
                    for (int c = grp.Nodes.Count - 1; c >= 0; c--)            // 카테고리
                    {
                        TreeNode cat = grp.Nodes[c];
                        for (int r = cat.Nodes.Count - 1; r >= 0; r--)        // 레인지
                        {
                            TreeNode rng = cat.Nodes[r];
                            string key = CategoryKey(rng);
                            for (int l = rng.Nodes.Count - 1; l >= 0; l--)   // 라벨
                                if (!IsSupportedForModel(key, rng.Nodes[l].Text))
                                    rng.Nodes.RemoveAt(l);                    // 이 모델 미지원 라벨 제거
                            if (rng.Nodes.Count == 0) cat.Nodes.RemoveAt(r); // 빈 범위 제거
                        }
                        if (cat.Nodes.Count == 0) grp.Nodes.RemoveAt(c);     // 카테고리 비면 제거
                    }
                    if (grp.Nodes.Count == 0) treeView1.Nodes.RemoveAt(i);   // 그룹 비면 제거
                }
            }
            finally { treeView1.EndUpdate(); }

            // The tree just changed, so the detail grid and its cached view models would point at
            // nodes that may be gone. They are reset here.
            LeaveVirtual(dataGridView2);   // 모델 변경 시 표면·쌓인 행·캐시 초기화 (잔류 편집기 방지)
            _mainVm = null;                // Main 단계도 초기화
            _currentDetailItem = null;
            treeView1.Invalidate();        // 정리된 트리 다시 그림
        }

        private void Main_Load(object sender, EventArgs e)
        {
            // Order matters here. The full sequence must exist before dataGridView1 is rendered
            // from _fullCalibrationList, and the combos are initialised before the tree root and
            // context menu are built.
            GenerateFullSequence();
            // ★ DataSource/버튼 없이 코드만으로 표시 (DGV1은 READ-ONLY)
            RenderItemsToGrid(dataGridView1, _fullCalibrationList);
            ApplyCustomGridStyles(dataGridView1);
            InitTreeBuilderCombos(); // ★ 모델/DAC Type 선택 도구상자 초기화
            EnsureInitRoot();        // Main Initialization 트리 루트 생성
            SetupTreeContextMenu();  // treeView1 우클릭 메뉴
            ApplyCustomGridStyles(dataGridView2);
            dataGridView2.Rows.Clear();
            // The dataGridView2 handlers are attached in code, and CellValueNeeded/CellValuePushed
            // serve the grid's virtual mode. Each is attached once, at load.
            dataGridView2.CellEndEdit += dataGridView2_CellEndEdit;
            dataGridView2.CellValueNeeded += dataGridView2_CellValueNeeded;   // 가상 모드
            dataGridView2.CellValuePushed += dataGridView2_CellValuePushed;
            dataGridView2.CellFormatting += dataGridView2_CellFormatting;
            dataGridView2.CellBeginEdit += dataGridView2_CellBeginEdit;
            dataGridView2.RowPostPaint += dataGridView2_RowPostPaint;
            // Grid data errors, such as a combo cell holding a value no longer in its list, are
            // swallowed so that no exception dialog appears.
            dataGridView2.DataError += (s, ev) => { ev.ThrowException = false; };  // 콤보 잔류값 던짐 방지
            dataGridView2.CurrentCellDirtyStateChanged += (s, ev) =>
            {
                // 콤보박스는 한 번 클릭만으로 선택+확정. 텍스트 셀은 즉시 커밋하지 않음 → CellValuePushed 반복 방지.
                if (dataGridView2.IsCurrentCellDirty && dataGridView2.CurrentCell is DataGridViewComboBoxCell)
                    dataGridView2.CommitEdit(DataGridViewDataErrorContexts.Commit);
            };

            ApplyEditMode();         // 로드할 때도 체크 상태를 한 번 적용
        }

        /// <summary>
        /// While a calibration runs, closing only requests cancellation and keeps the form open;
        /// the user has to close again once the run has stopped. Otherwise the sensor polling, the
        /// sensor, the TCP link and the switch are shut down, and the configuration is saved.
        /// </summary>
        private void Main_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_calRunning)
            {
                StopButton_Click(this, EventArgs.Empty);   // 내부 CTS 취소
                e.Cancel = true;                           // 닫기 보류 (교정 정리 끝난 뒤 사용자가 다시 닫기)
                MessageBox.Show("교정 시퀀스를 중단하는 중입니다.\n출력이 꺼진 뒤 다시 닫아주세요.",
                                "종료 대기", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            StopSensorPolling();
            sensor.Disconnect();
            // 폼이 사라진 뒤 수신 스레드가 상태 이벤트(Invoke)를 올리지 않도록 링크도 여기서 닫는다
            tcp.DisconnectTcp();
            switchSession.Disconnect(false);
            ConfigManager.Instance.Save();   // [OK] 버튼 없이 종료해도 설정 보존
        }

        // ★ JSON 없이 DGV1을 코드로 직접 렌더링 (READ-ONLY)
        private void RenderItemsToGrid(DataGridView dgv, List<CalibrationItem> items)
        {
            dgv.Rows.Clear();
            _rowMap.Clear();
            int row = 1;
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var map = new ItemRowMap();

                // 항목 시작 표시 (헤더)
                int sepIdx = dgv.Rows.Add();
                dgv.Rows[sepIdx].Cells[0].Value = SectionTitle(item);
                dgv.Rows[sepIdx].Cells[1].Value = "";
                dgv.Rows[sepIdx].Tag = item;
                dgv.Rows[sepIdx].Cells[0].Style.BackColor = Color.LightGray;
                dgv.Rows[sepIdx].ReadOnly = true;

                dgv.Rows[sepIdx].HeaderCell.Value = (row++).ToString();
                map.Header = sepIdx;

                map.SourceDelay    = AddItemRow(dgv, item, "Delay", item.SourceDelay.ToString(), false, ref row);
                map.SamplingDelay  = AddItemRow(dgv, item, "Sampling Delay", item.SamplingDelay.ToString(), false, ref row);
                map.AverageCount   = AddItemRow(dgv, item, "Average Count", item.AverageCount.ToString(), false, ref row);
                map.Target1        = AddItemRow(dgv, item, "DAC Source 1", item.TargetDac1, false, ref row);
                // The DAC Measure rows exist only for items that read the SMU, so the row count
                // per item varies.
                if (item.ReadsSmu)
                    map.Measure1   = AddItemRow(dgv, item, "DAC Measure 1", "", true, ref row);
                map.Dmm1           = AddItemRow(dgv, item, "DMM 1", "", true, ref row);
                map.Target2        = AddItemRow(dgv, item, "DAC Source 2", item.TargetDac2, false, ref row);
                if (item.ReadsSmu)
                    map.Measure2   = AddItemRow(dgv, item, "DAC Measure 2", "", true, ref row);
                map.Dmm2           = AddItemRow(dgv, item, "DMM 2", "", true, ref row);
                map.Ratio          = AddItemRow(dgv, item, "Ratio", "", true, ref row);
                map.Offset         = AddItemRow(dgv, item, "Offset", "", true, ref row);
                _rowMap[item] = map;
            }

            dgv.AutoResizeRowHeadersWidth(DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders);
        }

        /// <summary>
        /// Adds one label/value row tagged with its item and returns its grid index; counter is
        /// advanced through ref so numbering carries on across calls. Result rows (isResult) are
        /// shaded and read-only, while input rows stay white and editable.
        /// </summary>
        private int AddItemRow(DataGridView dgv, CalibrationItem item, string label, string value, bool isResult, ref int counter)
        {
            int rIdx = dgv.Rows.Add();
            dgv.Rows[rIdx].Cells[0].Value = label;
            dgv.Rows[rIdx].Cells[1].Value = value;
            dgv.Rows[rIdx].Tag = item;
            dgv.Rows[rIdx].Cells[0].Style.BackColor = Color.FromArgb(245, 245, 245);
            dgv.Rows[rIdx].Cells[1].Style.BackColor = isResult ? Color.FromArgb(250, 250, 235) : Color.White;
            dgv.Rows[rIdx].Cells[1].ReadOnly = isResult;
            dgv.Rows[rIdx].HeaderCell.Value = (counter++).ToString();
            return rIdx;
        }

        private string SectionTitle(CalibrationItem item)
        {
            // Builds a header such as "--- CV Measure (4probe) 10V Range ---" from a CV_Measure_4P
            // item in four-probe mode with RangeName "10V". Categories not listed fall back to the
            // enum name, and a probe mode other than two or four adds no suffix.
            string probe = item.Probe == ProbeMode.TwoProbe ? " (2probe)"
                         : item.Probe == ProbeMode.FourProbe ? " (4probe)" : "";
            string catName;
            switch (item.Category)
            {
                case CalCategory.CV_Source_2P: case CalCategory.CV_Source_4P:   catName = "CV Source"; break;
                case CalCategory.CV_Measure_2P: case CalCategory.CV_Measure_4P: catName = "CV Measure"; break;
                case CalCategory.CC_Low_Limit_2P: case CalCategory.CC_Low_Limit_4P:   catName = "CC Low Limit"; break;
                case CalCategory.CC_High_Limit_2P: case CalCategory.CC_High_Limit_4P: catName = "CC High Limit"; break;
                case CalCategory.CC_Source:  catName = "CC Source"; break;
                case CalCategory.CC_Measure: catName = "CC Measure"; break;
                case CalCategory.CV_Low_Limit:  catName = "CV Low Limit"; break;
                case CalCategory.CV_High_Limit: catName = "CV High Limit"; break;
                default:                        catName = item.Category.ToString(); break;
            }
            return $"--- {catName}{probe} {item.RangeName} Range ---";
        }

        // 신규(섹션 구조)용 렌더러
        private void RenderToGrid(DataGridView dgv, List<CalSection> sections)
        {
            dgv.Rows.Clear();
            int rowIdx = 0;
            foreach (var sec in sections)
            {
                foreach (var crow in sec.Rows)
                {
                    int idx = dgv.Rows.Add();
                    rowIdx++;
                    dgv.Rows[idx].Cells[0].Value = crow.Label;
                    dgv.Rows[idx].Cells[1].Value = crow.Value;
                    dgv.Rows[idx].HeaderCell.Value = rowIdx.ToString();

                    if (crow.IsHeader)
                    {
                        dgv.Rows[idx].Cells[0].Style.BackColor = Color.LightGray;
                        dgv.Rows[idx].ReadOnly = true;
                    }
                    else
                    {
                        dgv.Rows[idx].Cells[0].Style.BackColor = Color.FromArgb(245, 245, 245);
                        dgv.Rows[idx].Cells[1].Style.BackColor = Color.White;
                        dgv.Rows[idx].ReadOnly = false;
                    }
                }
            }
            dgv.AutoResizeRowHeadersWidth(DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders);
        }

        // ★ SMU TCP 연결 (재시도) - 비동기 처리
        private async Task<bool> ConnectMotivWithRetryAsync(string ip, int port, int attempts = 3,
                                                     int delayMs = 250, int perTryTimeoutMs = 1000)
        {
            for (int i = 1; i <= attempts; i++)
            {
                try
                {
                    await tcp.ConnectTcpAsync(ip, port, perTryTimeoutMs);
                    return true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[SMU] 연결 시도 {i}/{attempts} 실패: {ex.Message}");
                    if (i < attempts) await Task.Delay(delayMs);
                }
            }
            return false;   // 호출자가 뒤의 장비 연결을 계속 진행하도록 예외 대신 false
        }

        private async Task ConnectSwitchWithRetryAsync(int attempts = 3,
                                                       int delayMs = 250, int perTryTimeoutMs = 1000)
        {
            // A switch port that is not a number marks the switch panel as disconnected and skips
            // every attempt.
            if (!int.TryParse(settings.SwitchPort, out int switchPort))
            {
                Console.WriteLine("Switch Port 번호가 올바르지 않습니다.");
                SetPanelStatus(SwitchingPanel, false);
                return;
            }
            for (int i = 1; i <= attempts; i++)
            {
                try
                {
                    // The switch Connect call is synchronous, so it runs on the thread pool to
                    // keep the UI thread free. A successful call ends the loop.
                    await Task.Run(() => switchSession.Connect(settings.SwitchIp, switchPort, perTryTimeoutMs));
                    break;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[Switch] 연결 시도 {i}/{attempts} 실패: {ex.Message}");
                    if (i < attempts) await Task.Delay(delayMs);
                    else OnSwitchConnectionStatusChanged(false, $"Switch 연결 실패: {ex.Message}");
                }
            }
        }
        private async void ConnectionButton_Click(object sender, EventArgs e)
        {
            // Acts as a toggle: if any panel reports connected, the click disconnects everything
            // instead of connecting.
            if (_panelConnected.Values.Any(v => v))
            {
                DisconnectAll();
                return;
            }
            string ip = settings.TcpIp;
            string voltageAddress = settings.GpibAddress_Voltage.ToString();
            string currentAddress = settings.GpibAddress_Current.ToString();
            string auxAddress = settings.GpibAddress_Aux.ToString();

            if (!int.TryParse(settings.Port, out int port))
            {
                MessageBox.Show("Port 번호를 올바르게 입력하세요");
                return;
            }

            // The identity queries run only when the SMU connects, and each is awaited before the
            // next sends, so every command's reply is read before the next command goes out. The
            // switch, GPIB and sensor connections still run when the SMU fails.
            bool smuConnected = await ConnectMotivWithRetryAsync(ip, port); // SMU 재시도
            if (smuConnected)
            {
                await UpdateModelNameAsync();
                await UpdateSerialNumberAsync();
                await UpdateCalDateAsync();
                await UpdateMACAddressAsync();
                await UpdateUSBIDAsync();
            }
            else
            {
                Console.WriteLine("SMU 연결 실패 — 모델/시리얼 읽기는 생략하고 나머지 장비 연결 계속");
            }

            await ConnectSwitchWithRetryAsync(); // Switch 재시도

            gpib.ConnectGpib(voltageAddress, currentAddress, auxAddress);

            // 온습도계 시리얼 연결 후 주기 폴링 시작
            try
            {
                // An unparsable sensor baud rate falls back to 9600. A sensor failure is logged
                // and leaves the other devices connected.
                int baud = int.TryParse(settings.SensorBaudRate, out int b) ? b : 9600;
                sensor.Connect(settings.SensorPortName, baud);
                StartSensorPolling();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"온습도계 연결 실패: {ex.Message}");
            }
        }

        // [조회 명령] MOTiV 모델명 조회
        private async Task UpdateModelNameAsync()
        {
            try
            {
                String modelName;
                // The fifth space-separated token of the "fwver" reply is the model code. For
                // example, a reply whose fifth token is "1" gives "520" and M520. Fewer than five
                // tokens leaves CurrentModel as it was, and an unknown code sets M525 with a blank
                // name.
                string response = await tcp.SendAndReceiveAsync("fwver", 1500, true);
                if (string.IsNullOrWhiteSpace(response)) return;

                string[] versions = response.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (versions.Length < 5) return;

                switch (versions[4])
                {
                    case "0": modelName = "525"; CurrentModel = MotivModel.M525; break;
                    case "1": modelName = "520"; CurrentModel = MotivModel.M520; break;
                    case "2": modelName = "520M"; CurrentModel = MotivModel.M520M; break;
                    default: modelName = ""; CurrentModel = MotivModel.M525; break;
                }

                string labelText = modelName.StartsWith("MOTiV ") ? modelName.Substring("MOTiV ".Length) : modelName;
                // UI 업데이트는 메인 스레드에서
                if (this.InvokeRequired)
                    this.Invoke(new Action(() => {
                        ModelNameTextBox.Text = modelName;
                        ModelLabel.Text = labelText;
                        RefreshTreeBuilderForModel();
                    }));
                else {
                    ModelNameTextBox.Text = modelName;
                    ModelLabel.Text = labelText;
                    RefreshTreeBuilderForModel();
                }
            }
            catch
            {
                // 조용히 실패
            }
        }

        // [조회 명령] MOTiV SerialNumber 조회
        private async Task UpdateSerialNumberAsync()
        {
            try
            {
                // The whole trimmed "fwserial" reply is taken as the serial number; an empty reply
                // leaves the text box as it was.
                string response = await tcp.SendAndReceiveAsync("fwserial", 1500, true);
                if (string.IsNullOrWhiteSpace(response)) return;

                string serial = response.Trim();
                if (this.InvokeRequired)
                    this.Invoke(new Action(() => { SerialNumberTextBox.Text = serial; }));
                else
                    SerialNumberTextBox.Text = serial;
            }
            catch
            {
            }
        }

        // [조회 명령] MOTiV CalDate 조회 (echo + Return + 교정일 + 프롬프트)
        private async Task UpdateCalDateAsync()
        {
            try
            {
                string response = await tcp.SendAndReceiveAsync("caldate", 1500, true);
                if (string.IsNullOrWhiteSpace(response)) return;

                // 에코/프롬프트가 섞여 있으므로 6자리 숫자 토큰만 추출
                string calDate = response.Split(new[] { ' ', '\t', '\r', '\n' },
                                                StringSplitOptions.RemoveEmptyEntries)
                                         .FirstOrDefault(t => t.Length == 6 && t.All(char.IsDigit))
                                 ?? response.Trim();

                if (this.InvokeRequired)
                    this.Invoke(new Action(() => { CalDateTextBox.Text = calDate; }));
                else
                    CalDateTextBox.Text = calDate;
            }
            catch
            {
            }
        }

        // ★ 교정 완료 시 오늘 날짜(yyMMdd)를 SMU에 기록하고 좌측 교정일 칸도 갱신
        private async Task SaveCalDateTodayAsync()
        {
            // The yyMMdd form yields six digits, the same shape UpdateCalDateAsync looks for when
            // it reads the date back.
            string today = DateTime.Now.ToString("yyMMdd");
            try
            {
                await command.SendCalCommandAsync("caldate " + today);
                // The text box is updated only if the send finished without throwing; a failure is
                // logged and the old value stays.
                if (this.InvokeRequired)
                    this.Invoke(new Action(() => { CalDateTextBox.Text = today; }));
                else
                    CalDateTextBox.Text = today;
                Console.WriteLine($"[CALDATE] 교정일 저장: {today}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[CALDATE] 교정일 저장 실패: {ex.Message}");
            }
        }

        // [조회 명령] MAC Address 조회 (macaddr)
        private async Task UpdateMACAddressAsync()
        {
            try
            {
                string response = await tcp.SendAndReceiveAsync("macaddr", 1500, true);
                if (string.IsNullOrWhiteSpace(response)) return;

                // The whole trimmed "macaddr" reply is shown as the MAC address.
                string macaddr = response.Trim();
                if (this.InvokeRequired)
                    this.Invoke(new Action(() => { MACAddressTextBox.Text = macaddr; }));
                else
                    MACAddressTextBox.Text = macaddr;
            }
            catch
            {
            }
        }

        // [조회 명령] USB PID / Serial 조회 (usbid)
        private async Task UpdateUSBIDAsync()
        {
            try
            {
                string response = await tcp.SendAndReceiveAsync("usbid", 1500, true);
                if (string.IsNullOrWhiteSpace(response)) return;

                string message = response.Trim();
                // The first token of the "usbid" reply is the PID and the second is the serial. A
                // missing token leaves its text box unchanged.
                string[] usbParts = message.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (this.InvokeRequired)
                    this.Invoke(new Action(() => {
                        if (usbParts.Length >= 1) USBIDPIDTextBox.Text = usbParts[0];
                        if (usbParts.Length >= 2) USBIDSerialTextBox.Text = usbParts[1];
                    }));
                else
                {
                    if (usbParts.Length >= 1) USBIDPIDTextBox.Text = usbParts[0];
                    if (usbParts.Length >= 2) USBIDSerialTextBox.Text = usbParts[1];
                }
            }
            catch
            {
            }
        }

        // [설정 명령] 시리얼/MAC/USB 부분 설정 (fwserial/macaddr/usbid, 비우면 생략). 연결 전·측정 중엔 잠금.
        private async void materialColorIconButton31_Click(object sender, EventArgs e)
        {
            // Writes device identity only while connected and idle. The sender button is disabled
            // until the finally block, so a double click cannot send twice.
            if (!isTcpConnected) { MessageBox.Show("먼저 장비에 연결하세요."); return; }
            if (_calRunning || _initRunning) { MessageBox.Show("측정 중에는 설정할 수 없습니다."); return; }
            var btn = sender as Control;                  // Set 버튼 비활성 (중복 실행 방지)
            if (btn != null) btn.Enabled = false;
            try
            {
                string serial = SerialNumberTextBox.Text.Trim();
                string mac    = MACAddressTextBox.Text.Trim();
                string usbPid = USBIDPIDTextBox.Text.Trim();
                string usbSer = USBIDSerialTextBox.Text.Trim();

                // Each non-empty field is sent in turn, and a throwing send skips the ones after
                // it. The USB ID goes out only when both PID and serial are filled; if only one is
                // filled it is skipped with a log line.
                if (serial.Length > 0)            await command.SendCalCommandAsync("fwserial " + serial);
                if (mac.Length > 0)               await command.SendCalCommandAsync("macaddr " + mac);
                if (usbPid.Length > 0 && usbSer.Length > 0)
                    await command.SendCalCommandAsync($"usbid {usbPid} {usbSer}");
                else if (usbPid.Length > 0 || usbSer.Length > 0)
                    Console.WriteLine("[SET] USB 설정 생략 — PID·Serial 두 값이 모두 필요합니다.");

                Console.WriteLine("[SET] 장비 정보 설정 완료");
            }
            catch (Exception ex)
            {
                MessageBox.Show("설정 중 오류 발생: " + ex.Message);
            }
            finally
            {
                if (btn != null) btn.Enabled = true;      // ★ 반드시 해제
            }
        }

        private void StopButton_Click(object sender, EventArgs e)
        {
            // The CTS field is copied to a local, so a concurrent reset of _calCts between the
            // check and Cancel does no harm. A source already disposed is ignored. FormClosing
            // also calls this method.
            var cts = _calCts;
            if (cts == null) return;
            try { if (!cts.IsCancellationRequested) cts.Cancel(); }
            catch (ObjectDisposedException) { /* 이미 정리됨 */ }
        }

        private void DisconnectAll()
        {
            // Disconnecting is refused during calibration. Unlike FormClosing, this path does not
            // save the configuration.
            if (_calRunning)
            {
                MessageBox.Show("교정이 진행 중입니다.\nStop 으로 중단한 뒤 해제하세요.",
                                "해제 불가", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            tcp.DisconnectTcp();
            switchSession.Disconnect(false);   // 통신 경로만 정리
            StopSensorPolling();               // 온습도계 폴링 타이머 중지
            sensor.Disconnect();
            gpib.DisconnectGpib();
        }

        // 설정창 (Setting Buttton)
        private void SettingButton_Click(object sender, EventArgs e)
        {
            using (var frm = new SettingForm(_switch))
            {
                // Device labels are refreshed only when the dialog returns OK.
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    Console.WriteLine($"설정이 변경되었습니다.");
                    UpdateDeviceLabels();
                }
            }
        }

        // SMU TCP 연결 상태변경 이벤트 핸들러
        private void OnTcpConnectionStatusChanged(bool isConnected, string message)
        {
            // UI 업데이트는 메인 스레드에서
            if (this.InvokeRequired)
            {
                // A call from a background thread re-enters itself through a blocking Invoke, so
                // the rest of the method always runs on the UI thread.
                this.Invoke(new Action(() => OnTcpConnectionStatusChanged(isConnected, message)));
                return;
            }

            // isTcpConnected is the flag the device-info Set button checks before it sends
            // anything.
            isTcpConnected = isConnected;

            if (isConnected)
            {
                toolStripLabel1.ForeColor = Color.Aqua;
                DateTextBox.Text = DateTime.Now.ToString("yyyy-MM-dd");
            }
            else
            {
                toolStripLabel1.ForeColor = Color.Black;
            }

            SetPanelStatus(MOTiVPanel, isConnected);
        }

        // Switch TCP 연결 상태변경 이벤트 핸들러
        private void OnSwitchConnectionStatusChanged(bool isConnected, string message)
        {
            // UI 업데이트는 메인 스레드에서
            if (this.InvokeRequired)
            {
                // Same marshalling as the TCP handler; isSwitchConnected mirrors the latest
                // reported state.
                this.Invoke(new Action(() => OnSwitchConnectionStatusChanged(isConnected, message)));
                return;
            }

            isSwitchConnected = isConnected;
            Console.WriteLine("[Switch] " + message);
            SetPanelStatus(SwitchingPanel, isConnected);
        }

        private void OnSwitchFrameReceived(SMU_Auto_Cailbration.Switching.ParsedFrame frame)
        {
            Console.WriteLine("[Switch] " + SMU_Auto_Cailbration.Switching.Display.FormatFrame(frame));
        }

        // 데이터 수신 이벤트 핸들러
        private void OnTcpDataReceived(byte[] data)
        {
            // 폼 컨트롤 접근은 UI 스레드에서
            if (this.InvokeRequired)
            {
                // Invoking onto the UI thread keeps every access to receiveBuffer on that single
                // thread, because this handler is the only caller of ParseData shown here.
                this.Invoke(new Action(() => OnTcpDataReceived(data)));
                return;
            }

            // Seeking to the end appends the new bytes after whatever incomplete packet ParseData
            // left behind.
            receiveBuffer.Seek(0, SeekOrigin.End);
            receiveBuffer.Write(data, 0, data.Length);

            ParseData();
        }

        private void OnGpibStatusChanged(bool isConnected, string message)
        {
            // UI 스레드에서 실행하도록 BeginInvoke 사용
            this.BeginInvoke((MethodInvoker)(() =>
            {
                SetPanelStatus(VoltagePanel, isConnected);
                Console.WriteLine($"[SYSTEM] {message}");
            }));
        }

        private void OnGpibStatusCurrentChanged(bool isConnected, string message)
        {
            this.BeginInvoke((MethodInvoker)(() =>
            {
                SetPanelStatus(LowCurrentPanel, isConnected);
                Console.WriteLine($"[SYSTEM] {message}");
            }));
        }

        private void OnGpibStatusAuxChanged(bool isConnected, string message)
        {
            this.BeginInvoke((MethodInvoker)(() =>
            {
                SetPanelStatus(AuxPanel, isConnected);
                Console.WriteLine($"[Aux 2450] {message}");
            }));
        }

        // 수신 버퍼 중 하나의 Packet이 완성될 때까지 데이터가 쌓이면 파싱
        // 파싱된 데이터는 버퍼에서 삭제
        private void ParseData()
        {
            byte[] buffer = receiveBuffer.ToArray();
            int terminatorIndex = Array.IndexOf(buffer, (byte)'\n');

            // 완성된 패킷이 더 이상 없을 때까지 처리
            while (terminatorIndex >= 0)
            {
                // 완성된 패킷 추출 (개행 문자 제외)
                byte[] packetBytes = new byte[terminatorIndex];
                Array.Copy(buffer, 0, packetBytes, 0, terminatorIndex);
                string answer = Encoding.ASCII.GetString(packetBytes);

                command.SetResponseData(answer);

                Console.WriteLine($"LastCommand : {state.LastCommand}");
                // Only the ADC input voltage reply is shown, in textBox2; the other listed
                // commands get no UI handling here.
                switch (state.LastCommand)
                {
                    case "TRANSMIT_DATA_DAC_OUTPUT_AMPL":
                        break;
                    case "REQUEST_DATA_DAC_OUTPUT_AMPL":
                        break;
                    case "TRANSMIT_DATA_OUTPUT_SWITCH_MODE":
                        break;
                    case "REQUEST_DATA_ADC_INPUT_VOLTAGE":
                        textBox2.Text = answer;
                        break;
                    case "TRANSMIT_DATA_4PROBE_MODE":
                        break;
                    case "TRANSMIT_DATA_2PROBE_MODE":
                        break;
                }

                // The command is reset after the first packet, so any further packets in the same
                // buffer are handled as "None".
                state.LastCommand = "None";

                // 처리된 데이터 제거
                byte[] remainingData = new byte[buffer.Length - (terminatorIndex + 1)];
                Array.Copy(buffer, terminatorIndex + 1, remainingData, 0, remainingData.Length);

                // The stream is emptied and refilled with only the unparsed tail, and the loop
                // searches that tail again for the next newline.
                receiveBuffer.SetLength(0);
                receiveBuffer.Position = 0;
                receiveBuffer.Write(remainingData, 0, remainingData.Length);

                buffer = receiveBuffer.ToArray();
                terminatorIndex = Array.IndexOf(buffer, (byte)'\n');
            }
        }
    }
}
