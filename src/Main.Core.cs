using KST2450_Communication;
using SMU_Auto_Cailbration.ParsingInformation;
using SMU_Auto_Cailbration.Switching;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using static SMU_Auto_Cailbration.ConfigDialog;
using static SMU_Auto_Cailbration.Measurement;

namespace SMU_Auto_Cailbration
{
    public partial class Main : Form
    {
        // ── 장비 / 통신 ────────────────────────────────────────────────────────
        private readonly AppSettings settings;
        private readonly DeviceState state;
        private readonly TcpCommunication tcp;
        private readonly Command command;
        private readonly GPIB gpib;
        private readonly THSensor sensor;
        private readonly ConnectionSession switchSession;
        private readonly SwitchController _switch;
        private readonly MemoryStream receiveBuffer = new MemoryStream();

        private bool isTcpConnected;
        private bool isSwitchConnected;
        private bool isSensorConnected;
        private bool _sensorReadInProgress;

        // ── 연결 패널 ──────────────────────────────────────────────────────────
        private readonly Dictionary<Panel, bool> _panelConnected = new Dictionary<Panel, bool>();
        private readonly Dictionary<Panel, MaterialColorIconButton3> _connectButtons = new Dictionary<Panel, MaterialColorIconButton3>();
        private bool _connectionInDisconnectMode;
        private StatusDotPanel _sensorDot;

        // ── 시퀀스 / 그리드 ────────────────────────────────────────────────────
        private List<CalibrationItem> _fullCalibrationList = new List<CalibrationItem>();
        private readonly Dictionary<CalibrationItem, ItemRowMap> _rowMap = new Dictionary<CalibrationItem, ItemRowMap>();
        private List<TestVmRow> _mainVm;
        private CalibrationItem _currentDetailItem;
        private bool _currentIsTest;
        private string _currentTestGroup;
        private string _currentTestCategory;
        private string _currentTestRange;
        private string _currentTestTitle;
        private string _currentKey;
        private int _stageRowIdx = -1;
        private Color _stageOld0;
        private Color _stageOld1;
        private string _runStageLabel;
        private bool _suppressAfterCheck;
        private Form _snapshotForm;
        private DataGridView _snapshotGrid;

        // ── 실행 상태 ──────────────────────────────────────────────────────────
        private CancellationTokenSource _calCts;
        private bool _calRunning;
        private bool _initRunning;
        private bool _followRunning;
        private bool _measPathBad;
        private CalibrationItem _runningItem;
        private string _runningKey;
        private bool _runningIsTest;
        private TreeNode _expandedRunRange;
        private DateTime _runStartTime;
        private double _envTemperature;
        private double _envHumidity;
        private bool _hasEnvReading;
        private System.Windows.Forms.Timer _elapsedTimer;
        private System.Windows.Forms.Timer _sensorTimer;

        // ── 창 (타이틀바 / 최대화 / 복원) ──────────────────────────────────────
        private Button _titleMin;
        private Button _titleMax;
        private Button _titleClose;
        private bool _fakeMaximized;
        private bool _normalizingMax;
        private Rectangle _restoreBounds;
        private bool _wasMinimized;
        private bool _restoringBounds;
        private Rectangle _lastGoodBounds;
        private System.Windows.Forms.Timer _restoreRedrawTimer;

        // ── 상수 ───────────────────────────────────────────────────────────────
        private const double OppositeLimitHeadroom = 1.05;
        private const double CvCurrentLimitFixed = 0.001;
        private const double CcLimitCurrentLimit = 0.1;
        private const int OneGigResistorIndex = 11;         // 1GΩ
        private const int OutputOffSettleMs = 500;
        private const int EarlyPowerOnSettleMs = 1000;
        private const int SwitchWipeGapMs = 300;
        private const int LimitDacToOutputOnMs = 500;
        private const string InitRootText = "Initialization";
        private const string AllRootText = "ALL";
        private const string SwitchResistorRowLabel = "Switch Resistor";
        private const string DmmAverageFilterRowLabel = "DMM Average Filter";
        private const string DmmMedianFilterRowLabel = "DMM Median Filter";

        public enum ManualDmm { D3458, D6517, D2450 }

        public Main()
        {
            settings = ConfigManager.Instance.Settings;
            state = new DeviceState();
            tcp = new TcpCommunication();
            command = new Command(tcp, state, settings);
            gpib = new GPIB(settings);
            sensor = new THSensor();
            switchSession = new ConnectionSession();
            _switch = new SwitchController(switchSession);

            InitializeComponent();

            tcp.ConnectionStatusChanged += OnTcpConnectionStatusChanged;
            tcp.DataReceived += OnTcpDataReceived;
            sensor.ConnectionStatusChanged += OnSensorConnectionStatusChanged;
            switchSession.StatusChanged += OnSwitchConnectionStatusChanged;
            switchSession.FrameReceived += OnSwitchFrameReceived;
            gpib.GpibStatusChanged += OnGpibStatusChanged;
            gpib.GpibStatusCurrentChanged += OnGpibStatusCurrentChanged;
            gpib.GpibStatusAuxChanged += OnGpibStatusAuxChanged;
            MeasureTestSoftwareCheckBox.CheckedChanged += (s, e) => OnTestModeToggled();

            InitTitleBar();
            UpdateDeviceLabels();
            InitNplcCombos();
            WireConnectButtons();
            CreateSensorStatusDot();
            ApplyWindowStabilization();
            MigrateTestSettingsKeys();
        }

        /// <summary>
        /// settings.CalSettings 로 전체 교정 시퀀스 구성:
        /// CV Source/Measure 2P/4P × 전압 레인지, CC Source/Measure × 전류 레인지 (±/추가 레벨 포함)
        /// </summary>
        private void GenerateFullSequence()
        {
            var list = new List<CalibrationItem>();
            var plan = new[]
            {
                (CalCategory.CV_Source_2P, VoltageRange), (CalCategory.CV_Source_4P, VoltageRange),
                (CalCategory.CV_Measure_2P, VoltageRange), (CalCategory.CV_Measure_4P, VoltageRange),
                (CalCategory.CC_Source, CurrentRange), (CalCategory.CC_Measure, CurrentRange),
            };
            foreach (var (cat, ranges) in plan)
            {
                foreach (string range in ranges)
                {
                    // 설정에 없는 레인지는 시퀀스에서 제외
                    if (!settings.CalSettings.TryGetValue(range, out RangeConfig config) || config == null) continue;
                    string prefix = ConfigPrefix(cat);
                    string delay = GetConfigStr(config, prefix + "_StableDelay");
                    string delay2 = GetConfigStr(config, prefix + "_StableDelay2");
                    var item = new CalibrationItem
                    {
                        RangeName = range,
                        Category = cat,
                        SourceDelay = ParseConfigInt(config, prefix + "_StableDelay"),
                        SourceDelay2 = ParseDelayOr(delay2, delay),
                        SamplingDelay = ParseConfigInt(config, prefix + "_SamplingDelay"),
                        AverageCount = ParseConfigInt(config, prefix + "_AverageCount"),
                        TargetDac1 = GetConfigStr(config, prefix + "_TargetDac1"),
                        TargetDac2 = GetConfigStr(config, prefix + "_TargetDac2"),
                    };
                    if (item.UsesPlusMinusExtension)
                    {
                        // ± 값이 비어 있으면 기본 항목 값(DAC/Delay)을 따른다
                        item.MinusRef = NonEmptyOr(GetConfigStr(config, prefix + "_MinusRef"), item.MinusRef);
                        item.PlusRef = NonEmptyOr(GetConfigStr(config, prefix + "_PlusRef"), item.PlusRef);
                        item.MinusTargetDac1 = NonEmptyOr(GetConfigStr(config, prefix + "_Minus_TargetDac1"), item.TargetDac1);
                        item.MinusTargetDac2 = NonEmptyOr(GetConfigStr(config, prefix + "_Minus_TargetDac2"), item.TargetDac2);
                        item.MinusSourceDelay = ParseDelayOr(GetConfigStr(config, prefix + "_Minus_StableDelay"), delay);
                        item.MinusSourceDelay2 = ParseDelayOr(GetConfigStr(config, prefix + "_Minus_StableDelay2"), delay2);
                        item.PlusTargetDac1 = NonEmptyOr(GetConfigStr(config, prefix + "_Plus_TargetDac1"), item.TargetDac1);
                        item.PlusTargetDac2 = NonEmptyOr(GetConfigStr(config, prefix + "_Plus_TargetDac2"), item.TargetDac2);
                        item.PlusSourceDelay = ParseDelayOr(GetConfigStr(config, prefix + "_Plus_StableDelay"), delay);
                        item.PlusSourceDelay2 = ParseDelayOr(GetConfigStr(config, prefix + "_Plus_StableDelay2"), delay2);
                        item.ExtraLevels = BuildExtraLevels(range,
                            cat == CalCategory.CC_Source ? config.CC_Source_ExtraLevels : config.CC_Measure_ExtraLevels,
                            item.TargetDac1, item.TargetDac2, delay, delay2);
                    }
                    LoadItemResult(item);
                    list.Add(item);
                }
            }
            _fullCalibrationList = list;
        }

        // AUX(2450 가변 소스) 항목은 보조 장비가 2450 일 때만 지원
        private static bool IsAuxSupported()
        {
            return ConfigManager.Instance.Settings.DeviceAux == "keithley 2450";
        }

        // 스위치 플랜에 표준저항을 쓰는 카테고리 (CV 2p / Aux 는 전용 터미널)
        private static bool CategoryUsesResistor(string categoryKey)
        {
            switch (categoryKey)
            {
                case "CV 4p":
                case "CC":
                case "CC High Limit":
                case "CC Low Limit":
                case "CV High Limit":
                case "CV Low Limit":
                    return true;
                default:
                    return false;
            }
        }

        // 저항 번호 1~15 → 이름 (그 외 null)
        private static string ResistorNameOfIndex(int index)
        {
            return index >= 1 && index <= ResistorNames.Length ? ResistorNames[index - 1] : null;
        }

        // 저항 이름 → 번호 1~15 (모르는 이름 0)
        public static int ResistorIndexOfName(string name)
        {
            return Array.IndexOf(ResistorNames, name) + 1;
        }

        private static string ResistorConfigKey(string group, string categoryKey, string range)
            => group + "::" + categoryKey + "::" + range;

        private static string FixedRangeConfigKey(string key, string range)
            => key + "::" + range;

        /// <summary>leaf 는 text 와 같을 때만 체크, 상위는 하위 체크 여부를 따른다. Init 루트는 제외.</summary>
        private static void SetLeafCheckedByTypeDfs(TreeNodeCollection nodes, string text)
        {
            foreach (TreeNode n in nodes)
            {
                if (IsInitRoot(n)) continue;
                if (n.Nodes.Count == 0)
                {
                    n.Checked = n.Text == text;
                }
                else
                {
                    SetLeafCheckedByTypeDfs(n.Nodes, text);
                    n.Checked = AnyChildChecked(n);
                }
            }
        }

        // ── Win32 ──────────────────────────────────────────────────────────────
        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

        [DllImport("user32.dll")]
        private static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, uint flags);
    }

    internal static class DataGridViewExtensions
    {
        // 행을 한꺼번에 채우는 동안 레이아웃 보류
        public static void BeginUpdate(this DataGridView dgv)
        {
            dgv.SuspendLayout();
        }

        public static void EndUpdate(this DataGridView dgv)
        {
            dgv.ResumeLayout();
            dgv.Invalidate();
        }

        // protected DoubleBuffered 속성 설정
        public static void DoubleBuffered(this DataGridView dgv, bool enabled)
        {
            typeof(Control).GetProperty("DoubleBuffered",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(dgv, enabled, null);
        }
    }
}
