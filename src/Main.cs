using MaterialSkin.Controls;
using Newtonsoft.Json;
using SMU_Auto_Cailbration.ParsingInformation;
using SMU_Auto_Cailbration.Properties;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using static SMU_Auto_Cailbration.Command;
namespace SMU_Auto_Cailbration
{
    public partial class Main : Form
    {
        #region NPLC 
        private void InitNplcCombos()
        {
            // NPLC 콤보 채우기
            foreach (var c in new[] { MOTiVNPLCComboBox, VoltageNPLCCombox, LowCurrentNPLCCombox })
            {
                c.Items.Clear();
                c.Items.AddRange(NplcValues);
            }

            // 저장된 인덱스 복원 (+ 범위 체크는 ClampNplc 에서)
            MOTiVNPLCComboBox.SelectedIndex = ClampNplc(settings.SmuNplcIndex);
            VoltageNPLCCombox.SelectedIndex = ClampNplc(settings.NplcIndex_Voltage);
            LowCurrentNPLCCombox.SelectedIndex = ClampNplc(settings.NplcIndex_Current);

            // 바뀔 때 settings 갱신 → settings.json 저장
            MOTiVNPLCComboBox.SelectedIndexChanged += (s, e) => settings.SmuNplcIndex = MOTiVNPLCComboBox.SelectedIndex;
            VoltageNPLCCombox.SelectedIndexChanged += (s, e) => settings.NplcIndex_Voltage = VoltageNPLCCombox.SelectedIndex;
            LowCurrentNPLCCombox.SelectedIndexChanged += (s, e) => settings.NplcIndex_Current = LowCurrentNPLCCombox.SelectedIndex;

            // 보조 장비(가변 DMM) NPLC / GPIB 주소 (비연결이어도 설정 보존)
            AUXNPLCComboBox.Items.Clear();
            AUXNPLCComboBox.Items.AddRange(NplcValues);
            AUXNPLCComboBox.SelectedIndex = ClampNplc(settings.NplcIndex_Aux);
            AUXNPLCComboBox.SelectedIndexChanged += (s, e) => settings.NplcIndex_Aux = AUXNPLCComboBox.SelectedIndex;
            AUXAddressTextBox.Text = settings.GpibAddress_Aux;
            AUXAddressTextBox.TextChanged += (s, e) => settings.GpibAddress_Aux = AUXAddressTextBox.Text;

            // 입력 변경 즉시 settings→settings.json 영구저장 (연결과 무관 — 다음 실행에도 유지)
            MOTiVIPTextBox.TextChanged += (s, e) => settings.TcpIp = MOTiVIPTextBox.Text;
            MOTiVPortTextBox.TextChanged += (s, e) => settings.Port = MOTiVPortTextBox.Text;
            SwitchingIPTextBox.TextChanged += (s, e) => settings.SwitchIp = SwitchingIPTextBox.Text;
            SwitchingPortTextBox.TextChanged += (s, e) => settings.SwitchPort = SwitchingPortTextBox.Text;
            VoltageAddressTextBox.TextChanged += (s, e) => settings.GpibAddress_Voltage = VoltageAddressTextBox.Text;
            LowCurrentAddressTextBox.TextChanged += (s, e) => settings.GpibAddress_Current = LowCurrentAddressTextBox.Text;
        }

        // 유효범위 검사 (SMU NPLC)
        private static int ClampNplc(int i) => (i >= 0 && i < NplcValues.Length) ? i : 1;

        private void UpdateDeviceLabels()
        {
            label15.Text = settings.Device;        // MOTiV
            label16.Text = settings.DeviceCurrnet; // 6517B
            label17.Text = settings.DeviceAux;     // 34450A

            // 연결 비활성 상태에서도 settings.json 에 저장된 IP/Port 를 반영 (다음 실행에도 유지)
            MOTiVIPTextBox.Text = settings.TcpIp;
            MOTiVPortTextBox.Text = settings.Port;
            SwitchingIPTextBox.Text = settings.SwitchIp;
            SwitchingPortTextBox.Text = settings.SwitchPort;
            VoltageAddressTextBox.Text = settings.GpibAddress_Voltage;
            LowCurrentAddressTextBox.Text = settings.GpibAddress_Current;
            AUXAddressTextBox.Text = settings.GpibAddress_Aux;
        }

        // 패널별 연결/해제 버튼 찾아 배선 (단일 버튼 토글)
        private void WireConnectButtons()
        {
            foreach (Panel panel in new[] { MOTiVPanel, SwitchingPanel, VoltagePanel, LowCurrentPanel, AuxPanel })
            {
                if (panel == null) continue;
                // 해제 버튼은 무조건 숨김
                foreach (Control c in panel.Controls)
                    if (c.Name.IndexOf("Disconnection", StringComparison.OrdinalIgnoreCase) >= 0)
                        c.Visible = false;
                // 가시 버튼: Connection 포함이지만 Disconnection 은 제외
                var btn = panel.Controls.OfType<MaterialColorIconButton3>()
                    .FirstOrDefault(c => c.Name.IndexOf("Connection", StringComparison.OrdinalIgnoreCase) >= 0
                                      && c.Name.IndexOf("Disconnection", StringComparison.OrdinalIgnoreCase) < 0);
                if (btn == null) continue;
                _connectButtons[panel] = btn;
                _panelConnected[panel] = false;
                ApplyConnectButtonVisual(panel, false);
            }
        }

        // 버튼 BackColor + 텍스트 동기화
        private void ApplyConnectButtonVisual(Panel panel, bool connected)
        {
            // Panels with no matched connect button are ignored.
            if (panel == null || !_connectButtons.TryGetValue(panel, out var btn)) return;
            btn.BackColor = connected ? BtnConnectedColor : BtnDisconnectedColor;
            btn.Text = connected ? "Disconnect" : "Connect";
        }

        // 패널 연결 상태 조회 (Click 핸들러에서 현재 상태에 따라 분기)
        private bool IsPanelConnected(Panel panel)
        {
            return panel != null && _panelConnected.TryGetValue(panel, out var c) && c;
        }

        // 패널 연결 상태 갱신 + 버튼/메인 아이콘 시각 갱신 (UI 스레드 안전)
        private void SetPanelStatus(Panel panel, bool connected)
        {
            if (panel == null) return;
            var act = new System.Action(() =>
            {
                _panelConnected[panel] = connected;
                ApplyConnectButtonVisual(panel, connected);
                UpdateConnectionButtonIcon();
            });
            // Dictionary and control updates run on the UI thread. Invoke blocks the calling
            // worker thread until they finish.
            if (InvokeRequired) Invoke(act); else act();
        }

        // 5개 패널 중 하나라도 연결됐으면 메인 아이콘 = Color, 호버 = 해제 아이콘
        // 전부 해제면     메인 아이콘 = 회색, 호버 = Color
        private void UpdateConnectionButtonIcon()
        {
            // Nothing happens before WireConnectButtons has filled _panelConnected.
            if (ConnectionButton == null || _panelConnected.Count == 0) return;   // 디자이너 null 가드
            bool anyConnected = _panelConnected.Values.Any(v => v);
            // Icons are only reassigned when the any-connected state flips, so repeated calls with
            // no change do nothing.
            if (anyConnected == _connectionInDisconnectMode) return;
            _connectionInDisconnectMode = anyConnected;

            if (anyConnected)
            {
                ConnectionButton.ColorIcon = Resources._06connected_Color;                    // 기본=Color
                ConnectionButton.HoverColorIcon = Resources.Disconnection_Click;                 // 호버=해제
            }
            else
            {
                ConnectionButton.ColorIcon = Resources._06connected;                           // 기본=회색
                ConnectionButton.HoverColorIcon = Resources._06connected_Color;                   // 호버=Color (원상)
            }
        }

        // DeviceButton 클릭 → panel4 (좌측 장비 정보) 토글
        private void DeviceButton_Click(object sender, EventArgs e)
        {
            panel4.Visible = !panel4.Visible;
        }
        #endregion

        #region TH Meter
        // 센서 연결 LED — 그룹박스 우상단 내부
        private void CreateSensorStatusDot()
        {
            if (TemperatureHumiditygroupBox == null) return;
            _sensorDot = new StatusDotPanel
            {
                Size = new Size(16, 16),
                Location = new Point(TemperatureHumiditygroupBox.Width - 16 - 8, 25),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                BackColor = TemperatureHumiditygroupBox.BackColor,
                DotColor = StatusNeutralColor
            };
            TemperatureHumiditygroupBox.Controls.Add(_sensorDot);
            _sensorDot.BringToFront();
        }

        private void SetSensorStatus(bool connected)
        {
            if (_sensorDot == null) return;
            var col = connected ? StatusConnectedColor : StatusFailedColor;
            var act = new System.Action(() =>
            {
                _sensorDot.DotColor = col;
            });
            if (_sensorDot.InvokeRequired) _sensorDot.Invoke(act); else act();
        }

        private async Task FlashSensorDotAsync()
        {
            // Only flashes while the sensor is connected. After the 120 ms delay, the dot is
            // restored only if the sensor is still connected, so a failure colour set during the
            // delay is kept.
            if (_sensorDot == null || !isSensorConnected) return;
            _sensorDot.DotColor = SensorBlinkColor;
            await Task.Delay(120);
            if (isSensorConnected) _sensorDot.DotColor = StatusConnectedColor;
        }

        // 센서 연결 상태 변경 처리 (UI 스레드)
        private void OnSensorConnectionStatusChanged(bool isConnected, string message)
        {
            if (InvokeRequired)
            {
                // Re-enters itself on the UI thread so isSensorConnected and the polling timer are
                // only touched there.
                Invoke(new System.Action(() => OnSensorConnectionStatusChanged(isConnected, message)));
                return;
            }
            isSensorConnected = isConnected;
            SetSensorStatus(isConnected);
            Console.WriteLine("[Sensor] " + message);
            // A disconnect stops polling. Polling is not restarted here.
            if (!isConnected) StopSensorPolling();
        }

        // 센서 주기 폴링 (5초)
        private void StartSensorPolling()
        {
            // The timer and its Tick handler are created once, so repeated Start calls never add a
            // second handler.
            if (_sensorTimer == null)
            {
                _sensorTimer = new System.Windows.Forms.Timer();
                _sensorTimer.Interval = 5000;  // 5초
                _sensorTimer.Tick += SensorTimer_Tick;
            }
            _sensorTimer.Start();
        }

        // 센서 폴링 정지
        private void StopSensorPolling()
        {
            _sensorTimer?.Stop();
        }
        #endregion

        #region Logging
        // run 경과 시간 — 1초마다 hh:mm:ss 갱신
        private void StartElapsedTimer()
        {
            if (_elapsedTimer == null)
            {
                _elapsedTimer = new System.Windows.Forms.Timer();
                _elapsedTimer.Interval = 1000;
                _elapsedTimer.Tick += ElapsedTimer_Tick;
            }
            _elapsedTimer.Start();
        }

        private void StopElapsedTimer()
        {
            _elapsedTimer?.Stop();
            // 마지막 값 최종 갱신 (hh:mm:ss)
            TimeTextBox.Text = (DateTime.Now - _runStartTime).ToString(@"hh\:mm\:ss");
        }

        private void ElapsedTimer_Tick(object sender, EventArgs e)
        {
            TimeTextBox.Text = (DateTime.Now - _runStartTime).ToString(@"hh\:mm\:ss");
        }
        #endregion

        // 센서 폴링 tick — 이전 읽기가 진행 중이면 건너뜀
        private async void SensorTimer_Tick(object sender, EventArgs e)
        {
            // Ticks arrive every 5 s. While a read is still awaiting, later ticks are dropped
            // instead of running reads in parallel.
            if (_sensorReadInProgress) return;
            _sensorReadInProgress = true;
            try
            {
                var (ok, t, h) = await sensor.ReadAsync();
                // On a failed read, the previous temperature and humidity stay on screen.
                if (ok)
                {
                    TemperatureLabel.Text = $"{t:F1} ℃";
                    HumidityLabel.Text = $"{h:F1} %";
                    await FlashSensorDotAsync();
                }
            }
            finally
            {
                _sensorReadInProgress = false;
            }
        }

        /// 센서 미연결 시 (false, 0, 0), 연결 시 센서 값 읽기
        private async Task<(bool ok, double temp, double hum)> ReadSensorSafeAsync()
        {
            // Returns (false, 0, 0) without touching the sensor while it is disconnected.
            if (!isSensorConnected) return (false, 0, 0);
            return await sensor.ReadAsync();
        }

        /// <summary>
        /// DataGridView 공통 스타일링 — 헤더 정렬 비활성화, 폰트/선택 색 통일, 컬럼 Fill
        /// </summary>
        private void ApplyCustomGridStyles(DataGridView dgv)
        {
            dgv.AllowUserToAddRows = false;
            dgv.AllowUserToDeleteRows = false;
            // 전체 ReadOnly 해제 → 사용자 cell edit 허용
            dgv.ReadOnly = false;
            // 셀 폰트 — 휴먼모음T 11pt, 행 헤더 9pt
            dgv.DefaultCellStyle.Font = new Font("휴먼모음T", 11f);
            dgv.RowHeadersDefaultCellStyle.Font = new Font("휴먼모음T", 9f);
            // 선택 색 — 연하늘
            dgv.DefaultCellStyle.SelectionBackColor = Color.FromArgb(204, 232, 255);  // #CCE8FF
            dgv.DefaultCellStyle.SelectionForeColor = Color.Black;
            // 컬럼 "Fill" 모드 → 창 크기 만큼 균등 분배
            dgv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgv.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;

            // 모든 컬럼 정렬 비활성 (헤더 클릭 sort 차단)
            foreach (DataGridViewColumn col in dgv.Columns)
            {
                // Sorting is turned off so that grid row order stays as it was filled.
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
        }

        #region Switching 매핑
        // ============================================================
        // Switching 접점 자동 매핑
        // 레벨 전환마다 "그룹×카테고리×레인지" 전용의 자체 완결 접점 집합을 만든다.
        // ============================================================

        // 그룹 + 카테고리키 + 레인지 → 캘리브레이션 노드 고유 키
        private static string NodeKey(string group, string category, string range)
            => group + "|" + category + "|" + range;

        /// Combo2(카테고리) → 해당 레인지 배열
        public static string[] GetRangesForCombo2(string categoryKey)
        {
            switch (categoryKey)
            {
                case "CV 2p":
                case "CV 4p":
                case "CC High Limit":
                case "CC Low Limit":   // VL/VH 측정용
                    // High/Low Limit in CC measures voltage, so it uses the voltage ranges.
                    // High/Low Limit in CV uses the current ranges.
                    return GetActiveVoltageRange();
                case "CC":
                case "CV High Limit":
                case "CV Low Limit":   // IL/IH 측정용
                    return GetActiveCurrentRange();
                // AUX = 가변(Multimeter/DMM2450) — 지원 기기 풀 레인지
                case "V Aux": return PDRange_Voltage;
                case "C Aux": return PDRange_Current;
                // Unknown categories give an empty array, so IsSupportedForModel returns false for
                // every range.
                default: return new string[0];
            }
        }

        /// 현재 모델이 이 카테고리/레인지를 지원하는가
        private bool IsSupportedForModel(string categoryKey, string range)
        {
            // Aux categories depend only on IsAuxSupported, never on the range.
            if (categoryKey == "V Aux" || categoryKey == "C Aux") return IsAuxSupported();
            return GetRangesForCombo2(categoryKey).Contains(range);
        }

        /// <summary>
        /// 이 레인지가 "고전류" 에 해당하는가
        /// 기준 = 현재 설정된 6517B 레인지 이상 → 고전류(3458A), 미만 → 6517B
        /// </summary>
        private static bool IsHighCurrent(string range)
        {
            string range6517 = ConfigManager.Instance.Settings.Range6517;
            // With no 6517B range set, every current range is low current.
            if (range6517 == "None")
                return false; // 미설정 시 전부 저전류

            int boundary = Array.IndexOf(CurrentRange, range6517);
            // If the saved 6517B boundary is not in CurrentRange, "10mA" is used as the boundary
            // instead.
            if (boundary < 0) boundary = Array.IndexOf(CurrentRange, "10mA");
            int idx = Array.IndexOf(CurrentRange, range);
            if (idx < 0) return true; // 미지의 레인지는 안전하게 고전류(3458A) 경로
            // Unknown ranges go to the high-current (3458A) path. Example: a range not in
            // CurrentRange gives idx -1 and returns true.
            return idx <= boundary; // 배열은 큰 전류 → 작은 전류 순: boundary 까지가 고전류 그룹
        }

        /// CC 레인지별 기본 저항 인덱스
        private static int CurrentResistorIndex(string range)
        {
            bool isM520 = CurrentModel == MotivModel.M520M;
            // M520M 외 모델은 저전류 레인지에서 1G 저항 사용
            bool park1G = !isM520 && (range == "200pA" || range == "2nA" || range == "20nA" || range == "100nA");

            if (park1G) return OneGigResistorIndex;
            switch (range)
            {
                case "1A": return 3;
                case "100mA": return isM520 ? 4 : 5;
                case "10mA": return isM520 ? 5 : 6;
                case "1mA": return isM520 ? 6 : 7;
                case "100uA": return isM520 ? 7 : 8;
                case "10uA": return isM520 ? 8 : 9;
                case "1uA": return isM520 ? 9 : 10;
                case "100nA": return isM520 ? 10 : 12;
                // On M520M, 20nA also uses the 1G resistor, while 2nA and 200pA keep 14 and 15 on
                // every model.
                case "20nA": return isM520 ? OneGigResistorIndex : 13;
                case "2nA": return 14;
                case "200pA": return 15;
                // 0 means no mapping. BuildSwitchPlan turns 0 into a null plan.
                default: return 0;
            }
        }

        /// 4선식 CV 레인지별 저항
        private static int Probe4ResistorIndex(string range)
        {
            switch (range)
            {
                case "0.2V": return 8;
                case "2V": return 9;
                case "20V": return 10;
                case "200V": return 12;
                default: return 0;
            }
        }

        /// CC High/Low Limit — 전압 레인지별 저항
        private static int VoltageLimitResistorIndex(string range)
        {
            switch (range)
            {
                case "0.2V": return 3;
                case "2V": return 4;
                case "20V": return 5;
                case "200V": return 6;
                default: return 0;
            }
        }

        /// CV High/Low Limit — 전류 레인지별 저항
        private static int CurrentLimitResistorIndex(string range)
        {
            switch (range)
            {
                case "1A": return 3;
                case "100mA": return 4;
                case "10mA": return 5;
                case "1mA": return 6;
                case "100uA": return 7;
                case "10uA": return 8;
                case "1uA": return 9;
                case "100nA": return 10;
                case "20nA": return OneGigResistorIndex;
                case "2nA": return 13;
                case "200pA": return 14;
                default: return 0;
            }
        }

        /// 카테고리/레인지별 하드코딩 기본 저항 인덱스 (0 = 매핑 없음)
        public static int DefaultResistorIndex(string categoryKey, string range)
        {
            switch (categoryKey)
            {
                case "CV 4p": return Probe4ResistorIndex(range);
                case "CC": return CurrentResistorIndex(range);
                case "CC High Limit":
                case "CC Low Limit": return VoltageLimitResistorIndex(range);
                case "CV High Limit":
                case "CV Low Limit": return CurrentLimitResistorIndex(range);
                default: return 0;
            }
        }

        /// <summary>
        /// 현재 set에서 이 캘리브레이션 항목이 쓰는 저항 인덱스
        /// — 사용자가 "Switch 설정" 저항표에서 저장한 스위치 번호(SwitchResistors)가
        ///   있으면 메인 자동배선에 그대로 사용한다.
        ///   표에 없을 때만 레인지별 하드코딩 기본값(DefaultResistorIndex) 사용.
        /// group = "Source" / "Measure" / "Limit" (calibration.json 그룹), 0 = 매핑 불명
        /// </summary>
        private int ResistorIndexFor(string group, string categoryKey, string range)
        {
            string sw;
            // A null SwitchResistors table or a blank entry also falls back to the defaults.
            if (settings.SwitchResistors != null
                && settings.SwitchResistors.TryGetValue(ResistorConfigKey(group, categoryKey, range), out sw)
                && !string.IsNullOrWhiteSpace(sw))
            {
                int idx = ResistorIndexOfName(sw);
                // A saved switch name is used only if it resolves to 1-15. Anything else falls
                // back to the hard-coded default.
                if (idx >= 1 && idx <= 15) return idx;
            }
            return DefaultResistorIndex(categoryKey, range);
        }

        // 카테고리 → (설정표 그룹, 항목 키)
        private static void GroupAndCategoryOf(CalCategory cat, out string group, out string categoryKey)
        {
            switch (cat)
            {
                case CalCategory.CV_Source_2P: group = "Source"; categoryKey = "CV 2p"; break;
                case CalCategory.CV_Source_4P: group = "Source"; categoryKey = "CV 4p"; break;
                case CalCategory.CV_Measure_2P: group = "Measure"; categoryKey = "CV 2p"; break;
                case CalCategory.CV_Measure_4P: group = "Measure"; categoryKey = "CV 4p"; break;
                case CalCategory.CC_Source: group = "Source"; categoryKey = "CC"; break;
                case CalCategory.CC_Measure: group = "Measure"; categoryKey = "CC"; break;
                case CalCategory.CC_Low_Limit_2P:
                case CalCategory.CC_Low_Limit_4P: group = "Limit"; categoryKey = "CC Low Limit"; break;
                case CalCategory.CC_High_Limit_2P:
                case CalCategory.CC_High_Limit_4P: group = "Limit"; categoryKey = "CC High Limit"; break;
                case CalCategory.CV_Low_Limit: group = "Limit"; categoryKey = "CV Low Limit"; break;
                case CalCategory.CV_High_Limit: group = "Limit"; categoryKey = "CV High Limit"; break;
                // Unknown categories map to Source/CC, so they get a CC plan instead of no plan.
                default: group = "Source"; categoryKey = "CC"; break;
            }
        }

        /// <summary>
        /// 레벨(카테고리 + 레인지)에 필요한 자체 완결 접점 집합 — 해당 행/열 + LED
        /// 반환 null = 이 레벨의 매핑이 확정되지 않음 (이동 생략)
        /// </summary>
        private SMU_Auto_Cailbration.Switching.SwitchFunc[] BuildSwitchPlan(string group, string categoryKey, string range)
        {
            // 저항 인덱스 15 는 저항 행렬과 별개로 R_Led[14] 와 함께 단독 플랜
            if (ResistorIndexFor(group, categoryKey, range) == 15)
                return new[] { FhCcR[14], RLed[14] };

            switch (categoryKey)
            {
                case "CV 2p":
                    // 2선식 CV: 전용 터미널 사용 — 저항 행렬 미사용
                    return new[]
                    {
                        SMU_Auto_Cailbration.Switching.SwitchFunc.FH_CV,         // /Force_H_CV
                        SMU_Auto_Cailbration.Switching.SwitchFunc.DMM_3458_COM,  // /DMM2_COM_A
                        SMU_Auto_Cailbration.Switching.SwitchFunc.CV_LED,
                        SMU_Auto_Cailbration.Switching.SwitchFunc.W2_LED,
                        SMU_Auto_Cailbration.Switching.SwitchFunc.DMM_3458_LED,
                    };

                case "CV 4p":
                    // 4선식 CV: /Shunt[r] 경로 사용
                    int rCv4 = ResistorIndexFor(group, categoryKey, range);
                    // Out-of-range resistor indexes (0 means no mapping) return null. The caller
                    // then skips the move instead of indexing the 0-based arrays with r-1.
                    if (rCv4 < 1 || rCv4 > 15) return null;
                    return new[]
                    {
                        SMU_Auto_Cailbration.Switching.SwitchFunc.FH_CV,         // /Force_H_CV
                        SMU_Auto_Cailbration.Switching.SwitchFunc.FL_V,          // /Force_L_V
                        SMU_Auto_Cailbration.Switching.SwitchFunc.FL_V_COM,      // Force_L/_V_COM
                        FhCcR[rCv4 - 1],                                         // /Force_Cc_H[r]
                        FhShR[rCv4 - 1],                                         // /Force_Shunt[r]
                        FhSlR[rCv4 - 1],                                         // Force_Shunt_L[r]
                        SMU_Auto_Cailbration.Switching.SwitchFunc.CV_LED,
                        SMU_Auto_Cailbration.Switching.SwitchFunc.W4_LED,        // 4선식
                        SMU_Auto_Cailbration.Switching.SwitchFunc.DMM_3458_LED,
                        RLed[rCv4 - 1],                                          // R_Led[r]
                    };

                case "CC":
                    int r = ResistorIndexFor(group, categoryKey, range);
                    if (r < 1 || r > 15) return null;
                    var cc1 = FhCcR[r - 1];
                    var led1 = RLed[r - 1];
                    // CC uses the same resistor either way. High current routes through CC_H and
                    // the 3458A, low current through CC_L and the 6517B.
                    if (IsHighCurrent(range))
                        return new[]
                        {
                            SMU_Auto_Cailbration.Switching.SwitchFunc.CC_H,              // /Force_H_CC
                            SMU_Auto_Cailbration.Switching.SwitchFunc.DMM_3458_COM,      // /DMM2_COM_A
                            cc1,
                            SMU_Auto_Cailbration.Switching.SwitchFunc.CC_LED,
                            SMU_Auto_Cailbration.Switching.SwitchFunc.W2_LED,
                            SMU_Auto_Cailbration.Switching.SwitchFunc.DMM_3458_LED,
                            led1,
                        };
                    return new[]
                    {
                        SMU_Auto_Cailbration.Switching.SwitchFunc.CC_L,              // /Force_L_CC
                        SMU_Auto_Cailbration.Switching.SwitchFunc.DMM_6517_COM,      // /DMM1_COM_C
                        cc1,
                        SMU_Auto_Cailbration.Switching.SwitchFunc.CC_LED,
                        SMU_Auto_Cailbration.Switching.SwitchFunc.W2_LED,
                        SMU_Auto_Cailbration.Switching.SwitchFunc.DMM_6517_LED,
                        led1,
                    };

                case "CC High Limit":
                case "CC Low Limit":
                    // Limit 검증: 전압 저항(/Force_Cc_H) + 3458A
                    int n = ResistorIndexFor(group, categoryKey, range);
                    if (n < 1 || n > 15) return null;
                    return new[]
                    {
                        SMU_Auto_Cailbration.Switching.SwitchFunc.FH_CV,             // /Force_H_CV (전압 출력)
                        SMU_Auto_Cailbration.Switching.SwitchFunc.FL_V_COM,          // Force_L/_V_COM (공유)
                        SMU_Auto_Cailbration.Switching.SwitchFunc.DMM_3458_COM,      // /DMM2_COM_A
                        FhCcR[n - 1],                                                // /Force_Cc_H[n]
                        SMU_Auto_Cailbration.Switching.SwitchFunc.CC_LED,
                        SMU_Auto_Cailbration.Switching.SwitchFunc.W2_LED,
                        SMU_Auto_Cailbration.Switching.SwitchFunc.DMM_3458_LED,
                        RLed[n - 1],
                    };

                case "CV High Limit":
                case "CV Low Limit":
                    // Limit 검증: 고전류→3458A 경로, 그 외→6517B 경로
                    int curIdx = ResistorIndexFor(group, categoryKey, range);
                    if (curIdx < 1 || curIdx > 15) return null;
                    var cc2 = FhCcR[curIdx - 1];
                    var led2 = RLed[curIdx - 1];
                    if (IsHighCurrent(range))
                        return new[]
                        {
                            SMU_Auto_Cailbration.Switching.SwitchFunc.CC_H,          // /Force_H_CC
                            SMU_Auto_Cailbration.Switching.SwitchFunc.DMM_3458_COM,  // /DMM2_COM_A
                            cc2, SMU_Auto_Cailbration.Switching.SwitchFunc.CV_LED, SMU_Auto_Cailbration.Switching.SwitchFunc.W2_LED,
                            SMU_Auto_Cailbration.Switching.SwitchFunc.DMM_3458_LED, led2,
                        };
                    return new[]
                    {
                        SMU_Auto_Cailbration.Switching.SwitchFunc.CC_L,          // /Force_L_CC
                        SMU_Auto_Cailbration.Switching.SwitchFunc.DMM_6517_COM,  // /DMM1_COM_C
                        cc2, SMU_Auto_Cailbration.Switching.SwitchFunc.CV_LED, SMU_Auto_Cailbration.Switching.SwitchFunc.W2_LED,
                        SMU_Auto_Cailbration.Switching.SwitchFunc.DMM_6517_LED, led2,
                    };

                case "V Aux":
                case "C Aux":
                    // 가변 DMM 단독 입력 — 저항 무관
                    return new[]
                    {
                        SMU_Auto_Cailbration.Switching.SwitchFunc.AUX_P,
                        SMU_Auto_Cailbration.Switching.SwitchFunc.AUX_N,
                        SMU_Auto_Cailbration.Switching.SwitchFunc.AUX_LED,
                        SMU_Auto_Cailbration.Switching.SwitchFunc.DMM_2450_LED,
                    };

                default:
                    return null;
            }
        }

        /// <summary>
        /// MANUAL_SET 전용 스위치 플랜 — 소스 종류(CC/CV), 2선식/4선식, DMM, 저항 인덱스로 접점 구성
        /// </summary>
        public static Switching.SwitchFunc[] BuildManualSwitchPlan(
            bool isCc, bool fourProbe, ManualDmm dmm, int resistorIndex)
        {
            var plan = new List<Switching.SwitchFunc>();
            // D2450 returns early with a fixed set of contacts. isCc, fourProbe and resistorIndex
            // are not used on this path.
            if (dmm == ManualDmm.D2450)
            {
                // 가변 DMM: 저항/전용터미널 무관
                plan.Add(Switching.SwitchFunc.DMM_2450_COM);
                plan.Add(Switching.SwitchFunc.FL_V_COM);
                plan.Add(Switching.SwitchFunc.DMM_2450_LED);
                plan.Add(Switching.SwitchFunc.W4_LED);
                return plan.ToArray();
            }
            bool is6517 = dmm == ManualDmm.D6517;
            // CC picks its force terminal by DMM: CC_L goes with the 6517B and CC_H with the
            // 3458A.
            if (isCc) plan.Add(is6517 ? Switching.SwitchFunc.CC_L : Switching.SwitchFunc.CC_H);
            else plan.Add(Switching.SwitchFunc.FH_CV);
            if (fourProbe) { plan.Add(Switching.SwitchFunc.FL_V); plan.Add(Switching.SwitchFunc.FL_V_COM); }
            else
            {
                // 2선식: DMM COM 접점
                plan.Add(is6517 ? Switching.SwitchFunc.DMM_6517_COM : Switching.SwitchFunc.DMM_3458_COM);
            }
            // 저항 인덱스 1~15 → 배열 인덱스 0~14
            if (resistorIndex >= 1 && resistorIndex <= FhCcR.Length)
            {
                plan.Add(FhCcR[resistorIndex - 1]);
                if (fourProbe) { plan.Add(FhShR[resistorIndex - 1]); plan.Add(FhSlR[resistorIndex - 1]); }
                plan.Add(RLed[resistorIndex - 1]);
            }
            plan.Add(isCc ? Switching.SwitchFunc.CC_LED : Switching.SwitchFunc.CV_LED);
            plan.Add(fourProbe ? Switching.SwitchFunc.W4_LED : Switching.SwitchFunc.W2_LED);
            plan.Add(is6517 ? Switching.SwitchFunc.DMM_6517_LED : Switching.SwitchFunc.DMM_3458_LED);
            return plan.ToArray();
        }

        /// <summary>이 표준저항 플랜에 전용 추가 스위치 사이클이 필요한가</summary>
        private bool NeedsExtraRelayCycling(SMU_Auto_Cailbration.Switching.SwitchFunc[] plan)
        {
            if (plan == null) return false;
            // Resistor indexes in SwitchExtraCycleResistors are 0-based, matching FhCcR. Indexes
            // out of range are ignored.
            foreach (int ri in SwitchExtraCycleResistors)
                if (ri >= 0 && ri < FhCcR.Length && System.Array.IndexOf(plan, FhCcR[ri]) >= 0) return true;
            return false;
        }

        /// <summary>
        /// 현재 캘리브레이션 항목의 카테고리/레인지로 스위치 자동 이동.
        /// 전부 해제 → (필요 시) 저전류 와이프 → 목표 플랜 순으로 적용
        /// </summary>
        private async Task MoveSwitchesAsync(string group, string categoryKey, string range)
        {
            // With no switch connection, the move is only logged and skipped. This is not an
            // error.
            if (_switch == null || !_switch.IsConnected)
            {
                Console.WriteLine($"[Switch] 미연결 — 스위치 이동 생략: {categoryKey} {range}");
                return;
            }

            var plan = BuildSwitchPlan(group, categoryKey, range);
            if (plan == null)
            {
                Console.WriteLine($"[Switch] 매핑 미정 — 스위치 이동 생략: {categoryKey} {range}");
                return;
            }

            try
            {
                // 레벨 전환 직후 릴레이가 완전히 벌어진 상태를 보장: 전부 해제 후 짧게 대기
                await _switch.EnableAllAsync(new SMU_Auto_Cailbration.Switching.SwitchFunc[0]);
                await Task.Delay(300);

                // 저전류 접점 와이프: 인접 저항 경유 후 목표 배선
                var wipe = BuildLowCurrentWipePlan(plan);
                if (wipe != null)
                {
                    await _switch.EnableAllAsync(wipe);
                    // Holds the wipe contacts for SwitchWipeGapMs before the target plan replaces
                    // them.
                    await Task.Delay(SwitchWipeGapMs);
                    Console.WriteLine($"[Switch] 저전류 접점 와이프: {categoryKey} {range} (딴 저항 경유 후 목표)");
                }

                await _switch.EnableAllAsync(plan);
                Console.WriteLine($"[Switch] 이동 완료: {categoryKey} {range} -> {string.Join(", ", plan)}");
            }
            catch (Exception ex)
            {
                // Switch errors are logged and rethrown, so the item is not run on a partial or
                // unknown relay state.
                Console.WriteLine($"[Switch] 이동 실패: {categoryKey} {range} — {ex.Message}");
                throw;
            }
        }
        /// <summary>
        /// 저전류 와이프 플랜 생성: 목표 플랜에서
        ///  - 저항 접점(FhCcR[i]) → 바로 아래 저항 접점으로 대체 (index0 은 index1)
        ///  - 저항 LED(RLed[i]) → 대체 저항에 맞춰 변경
        ///  - 나머지 접점 유지
        /// </summary>
        private SMU_Auto_Cailbration.Switching.SwitchFunc[] BuildLowCurrentWipePlan(SMU_Auto_Cailbration.Switching.SwitchFunc[] plan)
        {
            if (plan == null) return null;
            // 공유 경로가 없는 플랜은 제외
            if (System.Array.IndexOf(plan, SMU_Auto_Cailbration.Switching.SwitchFunc.FL_V_COM) < 0) return null;
            int ri = -1;
            // Takes the first resistor contact found in FhCcR order. The wipe plan swaps that
            // contact and its LED and keeps every other contact.
            for (int i = 0; i < FhCcR.Length; i++)
                if (System.Array.IndexOf(plan, FhCcR[i]) >= 0) { ri = i; break; }
            if (ri < 0) return null;
            // Resistor index 0 has no lower neighbour, so the wipe uses index 1 instead. Example:
            // ri 0 gives prev 1, and ri 5 gives prev 4.
            int prev = ri == 0 ? 1 : ri - 1;   // index0 → index1
            var wp = (SMU_Auto_Cailbration.Switching.SwitchFunc[])plan.Clone();
            for (int i = 0; i < wp.Length; i++)
            {
                // RLed is swapped for the same neighbour, so the LED matches the resistor that is
                // actually closed during the wipe.
                if (wp[i] == FhCcR[ri]) wp[i] = FhCcR[prev];
                else if (wp[i] == RLed[ri]) wp[i] = RLed[prev];
            }
            return wp;
        }

        // Limit 신규 시퀀스이면서 DAC 선행 설정이 아닐 때 0V 에서 Power ON
        private static bool LimitPowerOnAtZero
        {
            // True only when the new Limit sequence is on and the DACs are not set before output
            // on. The two settings together choose the power-on path.
            get { return ConfigManager.Instance.Settings.UseNewLimitSequence && !LimitDacsBeforeOutputOn; }
        }

        // 출력 ON 전에 Limit DAC 설정
        private static bool LimitDacsBeforeOutputOn
        {
            get { return ConfigManager.Instance.Settings.UseLimitDacsBeforeOutputOn; }
        }

        // 스위칭 전 소스 전압을 0 으로 내림
        private static bool UsesSourceWindDown
        {
            get { return LimitPowerOnAtZero; }
        }

        // 조기 Power ON 사용 여부 (현재 모든 경우 미사용)
        private static bool UsesEarlyPowerOn(CalibrationItem item)
        {
            // Every branch returns false, so early power-on is never used.
            if (item == null || item.AuxType != null) return false;
            if (LimitPowerOnAtZero) return false;
            if (LimitDacsBeforeOutputOn) return false;
            return false;
        }

        // ---- 콜드 스위칭 ----
        // 스위칭은 항상 출력 OFF 상태에서 수행 — 릴레이 접점 보호.
        private async Task MoveSwitchesColdAsync(string group, string categoryKey, string range, System.Threading.CancellationToken token)
        {
            // Lowers the DAC to 0 V before turning the output off, but only on the new Limit
            // sequence when the DACs are not set first. The 300 ms wait and OutputOffSettleMs both
            // honour the token.
            if (UsesSourceWindDown)
            {
                state.TargetVoltage = "0";
                await command.SendTransmitDacOutputAmplAsync();
                await Task.Delay(300, token);
            }
            // 출력 OFF 후 안정화 대기
            await command.SendTransmitOutputOffAsync();
            await Task.Delay(OutputOffSettleMs, token);
            await MoveSwitchesAsync(group, categoryKey, range);
        }
        #endregion
    }
}
