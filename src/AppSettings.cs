/*
 * Holds the program's settings as one object graph: connection endpoints and instrument choices as
 * strings, option flags as booleans, and keyed dictionaries of per-range calibration, test,
 * auxiliary and result records. Creating an AppSettings runs the property initializers first, so
 * every collection exists before the constructor body runs. The constructor then walks
 * Main.VoltageRange and Main.CurrentRange to put a RangeConfig under each name in CalSettings, and
 * Main.PDRange_Voltage and Main.PDRange_Current to put an AuxConfig under each name in
 * AuxSettings. The other classes here have no methods; they only carry data with defaults. Numeric
 * settings are kept as text, and none of these classes parse or range-check them.
 */
using System.Collections.Generic;

namespace SMU_Auto_Cailbration
{
    public class AppSettings
    {
        /// <summary>
        /// Host and port of the first network connection; the port is text too, so no numeric range
        /// is enforced here.
        /// </summary>
        public string TcpIp { get; set; } = "192.168.124.11";
        public string Port { get; set; } = "7001";

        /// <summary>
        /// A second host/port pair, independent of TcpIp/Port; the defaults give both pairs the
        /// same port text but different hosts.
        /// </summary>
        public string SwitchIp { get; set; } = "192.168.124.12";
        public string SwitchPort { get; set; } = "7001";

        /// <summary>
        /// The voltage and current bus addresses share the same default text, so both roles point
        /// at one address until one of them is changed.
        /// </summary>
        public string GpibAddress_Voltage { get; set; } = "22";
        public string GpibAddress_Current { get; set; } = "22";

        /// <summary>
        /// Zero-based selection indices kept beside the device name strings below; nothing in this
        /// class ties an index to its name, so setting one leaves the other unchanged.
        /// </summary>
        public int SelectDeviceIndex { get; set; } = 0;
        public int SelectDeviceCurrentIndex { get; set; } = 0;

        public string Device { get; set; } = "keysight 3458A";
        public string DeviceCurrnet { get; set; } = "keithley 6487";

        /// <summary>
        /// A third instrument role with its own address, name and Nplc index, following the same
        /// pattern as the voltage and current roles.
        /// </summary>
        public string GpibAddress_Aux { get; set; } = "24";
        public string DeviceAux { get; set; } = "keithley 2450";
        public int NplcIndex_Aux { get; set; } = 1;

        /// <summary>
        /// Serial port name and baud rate, the rate stored as text like the other numeric values.
        /// </summary>
        public string SensorPortName { get; set; } = "COM1";
        public string SensorBaudRate { get; set; } = "9600";

        /// <summary>
        /// These Nplc settings are int indices, unlike the per-range Nplc fields in RangeConfig,
        /// which are strings.
        /// </summary>
        public int NplcIndex_Voltage { get; set; } = 1;
        public int NplcIndex_Current { get; set; } = 1;

        public int SmuNplcIndex { get; set; } = 1;
        /// <summary>
        /// Option flags; in this group only UseNewLimitSequence defaults to true.
        /// </summary>
        public bool IsAutoSaveInabled { get; set; } = false;
        public bool UseMeasCommands { get; set; } = false;
        public bool UseNewLimitSequence { get; set; } = true;
        public bool UseLimitDacsBeforeOutputOn { get; set; } = false;
        public bool LimitTestOppositeFromValue { get; set; } = false;


        /// <summary>
        /// String-keyed maps that start empty; reading a key that was never added through the
        /// indexer throws KeyNotFoundException, so reads need TryGetValue or ContainsKey.
        /// </summary>
        public Dictionary<string, string> FixedRanges { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> SwitchResistors { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, bool> HighAccuracy6517 { get; set; } = new Dictionary<string, bool>();

        /// <summary>
        /// Use6517AutoRange defaults to true, and Range6517 defaults to "10mA", which is one of the
        /// current-range names the constructor compares against.
        /// </summary>
        public bool Use6517AutoRange { get; set; } = true;
        public string Range6517 { get; set; } = "10mA";

        /// <summary>
        /// Two independent swap flags, both off by default.
        /// </summary>
        public bool SwapPlusMinusSource200pA { get; set; } = false;
        public bool SwapPlusMinusSource2nA { get; set; } = false;

        /// <summary>
        /// Filter maps keyed by text, both starting empty.
        /// </summary>
        public Dictionary<string, string> DmmAverageFilter { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> DmmMedianFilter { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// InitSelections starts empty; CalSettings and AuxSettings are the only collections the
        /// constructor fills.
        /// </summary>
        public List<string> InitSelections { get; set; } = new List<string>();
        /// <summary>
        /// Voltage and current range names share this one dictionary, so RangeConfig carries fields
        /// for both kinds. The constructor sets only the voltage-side targets for voltage names and
        /// only the current-side targets for current names.
        /// </summary>
        public Dictionary<string, RangeConfig> CalSettings { get; set; } = new Dictionary<string, RangeConfig>();
        public Dictionary<string, TestConfig> TestSettings { get; set; } = new Dictionary<string, TestConfig>();
        public Dictionary<string, AuxConfig> AuxSettings { get; set; } = new Dictionary<string, AuxConfig>();
        /// <summary>
        /// CalResults starts empty; the constructor adds no entries to it.
        /// </summary>
        public Dictionary<string, CalResult> CalResults { get; set; } = new Dictionary<string, CalResult>();

        /// <summary>
        /// Seeds CalSettings and AuxSettings from four range-name collections on Main; each must be
        /// non-null when an AppSettings is built, because foreach over null throws
        /// NullReferenceException. Assignment through the indexer replaces any earlier entry. A
        /// name listed twice, or present in both the voltage and current lists, therefore ends with
        /// one fresh RangeConfig carrying only the overrides from the loop that ran last.
        /// </summary>
        public AppSettings()
        {
            // For each voltage range name, a new RangeConfig gets its voltage-side
            // TargetDac1/TargetDac2 pairs set to plus and minus half the range. For example, "20V"
            // sets every pair to "10" and "-10". A name that matches none of the four literals
            // keeps the RangeConfig defaults "0.1" and "-0.1".
            foreach (var range in Main.VoltageRange)
            {
                // The fresh object is stored before the branches run, so the branches can index
                // CalSettings[range] without a missing-key exception.
                CalSettings[range] = new RangeConfig();

                // The comparisons use exact, case-sensitive string equality, so "0.2v" or "0.2 V"
                // would match nothing and keep the defaults.
                if (range == "0.2V")
                {
                    CalSettings[range].CV_Source_2Porbe_TargetDac1 = "0.1";
                    CalSettings[range].CV_Source_2Porbe_TargetDac2 = "-0.1";
                    CalSettings[range].CV_Source_4Porbe_TargetDac1 = "0.1";
                    CalSettings[range].CV_Source_4Porbe_TargetDac2 = "-0.1";
                    CalSettings[range].CV_Measure_2Porbe_TargetDac1 = "0.1";
                    CalSettings[range].CV_Measure_2Porbe_TargetDac2 = "-0.1";
                    CalSettings[range].CV_Measure_4Porbe_TargetDac1 = "0.1";
                    CalSettings[range].CV_Measure_4Porbe_TargetDac2 = "-0.1";
                    CalSettings[range].CC_Low_Limit_2Porbe_TargetDac1 = "0.1";
                    CalSettings[range].CC_Low_Limit_2Porbe_TargetDac2 = "-0.1";
                    CalSettings[range].CC_Low_Limit_4Porbe_TargetDac1 = "0.1";
                    CalSettings[range].CC_Low_Limit_4Porbe_TargetDac2 = "-0.1";
                    CalSettings[range].CC_High_Limit_2Porbe_TargetDac1 = "0.1";
                    CalSettings[range].CC_High_Limit_2Porbe_TargetDac2 = "-0.1";
                    CalSettings[range].CC_High_Limit_4Porbe_TargetDac1 = "0.1";
                    CalSettings[range].CC_High_Limit_4Porbe_TargetDac2 = "-0.1";
                }

                // Each voltage branch writes the same sixteen fields: the CV_Source, CV_Measure,
                // CC_Low_Limit and CC_High_Limit pairs for both Porbe variants. Only the value
                // changes, always half the nominal range, with the negated text in TargetDac2.
                if (range == "2V")
                {
                    CalSettings[range].CV_Source_2Porbe_TargetDac1 = "1";
                    CalSettings[range].CV_Source_2Porbe_TargetDac2 = "-1";
                    CalSettings[range].CV_Source_4Porbe_TargetDac1 = "1";
                    CalSettings[range].CV_Source_4Porbe_TargetDac2 = "-1";
                    CalSettings[range].CV_Measure_2Porbe_TargetDac1 = "1";
                    CalSettings[range].CV_Measure_2Porbe_TargetDac2 = "-1";
                    CalSettings[range].CV_Measure_4Porbe_TargetDac1 = "1";
                    CalSettings[range].CV_Measure_4Porbe_TargetDac2 = "-1";
                    CalSettings[range].CC_Low_Limit_2Porbe_TargetDac1 = "1";
                    CalSettings[range].CC_Low_Limit_2Porbe_TargetDac2 = "-1";
                    CalSettings[range].CC_Low_Limit_4Porbe_TargetDac1 = "1";
                    CalSettings[range].CC_Low_Limit_4Porbe_TargetDac2 = "-1";
                    CalSettings[range].CC_High_Limit_2Porbe_TargetDac1 = "1";
                    CalSettings[range].CC_High_Limit_2Porbe_TargetDac2 = "-1";
                    CalSettings[range].CC_High_Limit_4Porbe_TargetDac1 = "1";
                    CalSettings[range].CC_High_Limit_4Porbe_TargetDac2 = "-1";
                }

                // "20V" gives "10" and "-10"; because these are strings, the exact text written
                // here is what later readers receive.
                if (range == "20V")
                {
                    CalSettings[range].CV_Source_2Porbe_TargetDac1 = "10";
                    CalSettings[range].CV_Source_2Porbe_TargetDac2 = "-10";
                    CalSettings[range].CV_Source_4Porbe_TargetDac1 = "10";
                    CalSettings[range].CV_Source_4Porbe_TargetDac2 = "-10";
                    CalSettings[range].CV_Measure_2Porbe_TargetDac1 = "10";
                    CalSettings[range].CV_Measure_2Porbe_TargetDac2 = "-10";
                    CalSettings[range].CV_Measure_4Porbe_TargetDac1 = "10";
                    CalSettings[range].CV_Measure_4Porbe_TargetDac2 = "-10";
                    CalSettings[range].CC_Low_Limit_2Porbe_TargetDac1 = "10";
                    CalSettings[range].CC_Low_Limit_2Porbe_TargetDac2 = "-10";
                    CalSettings[range].CC_Low_Limit_4Porbe_TargetDac1 = "10";
                    CalSettings[range].CC_Low_Limit_4Porbe_TargetDac2 = "-10";
                    CalSettings[range].CC_High_Limit_2Porbe_TargetDac1 = "10";
                    CalSettings[range].CC_High_Limit_2Porbe_TargetDac2 = "-10";
                    CalSettings[range].CC_High_Limit_4Porbe_TargetDac1 = "10";
                    CalSettings[range].CC_High_Limit_4Porbe_TargetDac2 = "-10";
                }

                // Delays, average counts, LimitStep and Nplc fields are not touched, so 200V
                // shares the class defaults for them with every other range.
                if (range == "200V")
                {
                    CalSettings[range].CV_Source_2Porbe_TargetDac1 = "100";
                    CalSettings[range].CV_Source_2Porbe_TargetDac2 = "-100";
                    CalSettings[range].CV_Source_4Porbe_TargetDac1 = "100";
                    CalSettings[range].CV_Source_4Porbe_TargetDac2 = "-100";
                    CalSettings[range].CV_Measure_2Porbe_TargetDac1 = "100";
                    CalSettings[range].CV_Measure_2Porbe_TargetDac2 = "-100";
                    CalSettings[range].CV_Measure_4Porbe_TargetDac1 = "100";
                    CalSettings[range].CV_Measure_4Porbe_TargetDac2 = "-100";
                    CalSettings[range].CC_Low_Limit_2Porbe_TargetDac1 = "100";
                    CalSettings[range].CC_Low_Limit_2Porbe_TargetDac2 = "-100";
                    CalSettings[range].CC_Low_Limit_4Porbe_TargetDac1 = "100";
                    CalSettings[range].CC_Low_Limit_4Porbe_TargetDac2 = "-100";
                    CalSettings[range].CC_High_Limit_2Porbe_TargetDac1 = "100";
                    CalSettings[range].CC_High_Limit_2Porbe_TargetDac2 = "-100";
                    CalSettings[range].CC_High_Limit_4Porbe_TargetDac1 = "100";
                    CalSettings[range].CC_High_Limit_4Porbe_TargetDac2 = "-100";
                }
            }
            // Current range names get only the eight current-side targets set: the CC_Source,
            // CC_Measure, CV_Low_Limit and CV_High_Limit pairs. Their voltage-side fields keep the
            // defaults.
            foreach (var range in Main.CurrentRange)
            {
                CalSettings[range] = new RangeConfig();

                // "200pA" gives 0.0000000001, which is 1e-10 A, half of 200 pA. The values are
                // written as plain decimal text, not in exponent notation.
                if (range == "200pA")
                {
                    CalSettings[range].CC_Source_TargetDac1 = "0.0000000001";
                    CalSettings[range].CC_Source_TargetDac2 = "-0.0000000001";
                    CalSettings[range].CC_Measure_TargetDac1 = "0.0000000001";
                    CalSettings[range].CC_Measure_TargetDac2 = "-0.0000000001";
                    CalSettings[range].CV_Low_Limit_TargetDac1 = "0.0000000001";
                    CalSettings[range].CV_Low_Limit_TargetDac2 = "-0.0000000001";
                    CalSettings[range].CV_High_Limit_TargetDac1 = "0.0000000001";
                    CalSettings[range].CV_High_Limit_TargetDac2 = "-0.0000000001";
                }

                if (range == "2nA")
                {
                    CalSettings[range].CC_Source_TargetDac1 = "0.000000001";
                    CalSettings[range].CC_Source_TargetDac2 = "-0.000000001";
                    CalSettings[range].CC_Measure_TargetDac1 = "0.000000001";
                    CalSettings[range].CC_Measure_TargetDac2 = "-0.000000001";
                    CalSettings[range].CV_Low_Limit_TargetDac1 = "0.000000001";
                    CalSettings[range].CV_Low_Limit_TargetDac2 = "-0.000000001";
                    CalSettings[range].CV_High_Limit_TargetDac1 = "0.000000001";
                    CalSettings[range].CV_High_Limit_TargetDac2 = "-0.000000001";
                }

                if (range == "20nA")
                {
                    CalSettings[range].CC_Source_TargetDac1 = "0.00000001";
                    CalSettings[range].CC_Source_TargetDac2 = "-0.00000001";
                    CalSettings[range].CC_Measure_TargetDac1 = "0.00000001";
                    CalSettings[range].CC_Measure_TargetDac2 = "-0.00000001";
                    CalSettings[range].CV_Low_Limit_TargetDac1 = "0.00000001";
                    CalSettings[range].CV_Low_Limit_TargetDac2 = "-0.00000001";
                    CalSettings[range].CV_High_Limit_TargetDac1 = "0.00000001";
                    CalSettings[range].CV_High_Limit_TargetDac2 = "-0.00000001";
                }

                // 100nA halves to 5e-8, written 0.00000005; from here on each value's only nonzero
                // digit is 5.
                if (range == "100nA")
                {
                    CalSettings[range].CC_Source_TargetDac1 = "0.00000005";
                    CalSettings[range].CC_Source_TargetDac2 = "-0.00000005";
                    CalSettings[range].CC_Measure_TargetDac1 = "0.00000005";
                    CalSettings[range].CC_Measure_TargetDac2 = "-0.00000005";
                    CalSettings[range].CV_Low_Limit_TargetDac1 = "0.00000005";
                    CalSettings[range].CV_Low_Limit_TargetDac2 = "-0.00000005";
                    CalSettings[range].CV_High_Limit_TargetDac1 = "0.00000005";
                    CalSettings[range].CV_High_Limit_TargetDac2 = "-0.00000005";
                }

                if (range == "1uA")
                {
                    CalSettings[range].CC_Source_TargetDac1 = "0.0000005";
                    CalSettings[range].CC_Source_TargetDac2 = "-0.0000005";
                    CalSettings[range].CC_Measure_TargetDac1 = "0.0000005";
                    CalSettings[range].CC_Measure_TargetDac2 = "-0.0000005";
                    CalSettings[range].CV_Low_Limit_TargetDac1 = "0.0000005";
                    CalSettings[range].CV_Low_Limit_TargetDac2 = "-0.0000005";
                    CalSettings[range].CV_High_Limit_TargetDac1 = "0.0000005";
                    CalSettings[range].CV_High_Limit_TargetDac2 = "-0.0000005";
                }

                // 10uA gives 0.000005, that is 5e-6, following the same halving.
                if (range == "10uA")
                {
                    CalSettings[range].CC_Source_TargetDac1 = "0.000005";
                    CalSettings[range].CC_Source_TargetDac2 = "-0.000005";
                    CalSettings[range].CC_Measure_TargetDac1 = "0.000005";
                    CalSettings[range].CC_Measure_TargetDac2 = "-0.000005";
                    CalSettings[range].CV_Low_Limit_TargetDac1 = "0.000005";
                    CalSettings[range].CV_Low_Limit_TargetDac2 = "-0.000005";
                    CalSettings[range].CV_High_Limit_TargetDac1 = "0.000005";
                    CalSettings[range].CV_High_Limit_TargetDac2 = "-0.000005";
                }

                if (range == "100uA")
                {
                    CalSettings[range].CC_Source_TargetDac1 = "0.00005";
                    CalSettings[range].CC_Source_TargetDac2 = "-0.00005";
                    CalSettings[range].CC_Measure_TargetDac1 = "0.00005";
                    CalSettings[range].CC_Measure_TargetDac2 = "-0.00005";
                    CalSettings[range].CV_Low_Limit_TargetDac1 = "0.00005";
                    CalSettings[range].CV_Low_Limit_TargetDac2 = "-0.00005";
                    CalSettings[range].CV_High_Limit_TargetDac1 = "0.00005";
                    CalSettings[range].CV_High_Limit_TargetDac2 = "-0.00005";
                }

                if (range == "1mA")
                {
                    CalSettings[range].CC_Source_TargetDac1 = "0.0005";
                    CalSettings[range].CC_Source_TargetDac2 = "-0.0005";
                    CalSettings[range].CC_Measure_TargetDac1 = "0.0005";
                    CalSettings[range].CC_Measure_TargetDac2 = "-0.0005";
                    CalSettings[range].CV_Low_Limit_TargetDac1 = "0.0005";
                    CalSettings[range].CV_Low_Limit_TargetDac2 = "-0.0005";
                    CalSettings[range].CV_High_Limit_TargetDac1 = "0.0005";
                    CalSettings[range].CV_High_Limit_TargetDac2 = "-0.0005";
                }

                // 10mA gives 0.005; this is also the range name that Range6517 defaults to.
                if (range == "10mA")
                {
                    CalSettings[range].CC_Source_TargetDac1 = "0.005";
                    CalSettings[range].CC_Source_TargetDac2 = "-0.005";
                    CalSettings[range].CC_Measure_TargetDac1 = "0.005";
                    CalSettings[range].CC_Measure_TargetDac2 = "-0.005";
                    CalSettings[range].CV_Low_Limit_TargetDac1 = "0.005";
                    CalSettings[range].CV_Low_Limit_TargetDac2 = "-0.005";
                    CalSettings[range].CV_High_Limit_TargetDac1 = "0.005";
                    CalSettings[range].CV_High_Limit_TargetDac2 = "-0.005";
                }

                if (range == "100mA")
                {
                    CalSettings[range].CC_Source_TargetDac1 = "0.05";
                    CalSettings[range].CC_Source_TargetDac2 = "-0.05";
                    CalSettings[range].CC_Measure_TargetDac1 = "0.05";
                    CalSettings[range].CC_Measure_TargetDac2 = "-0.05";
                    CalSettings[range].CV_Low_Limit_TargetDac1 = "0.05";
                    CalSettings[range].CV_Low_Limit_TargetDac2 = "-0.05";
                    CalSettings[range].CV_High_Limit_TargetDac1 = "0.05";
                    CalSettings[range].CV_High_Limit_TargetDac2 = "-0.05";
                }

                // 1A gives 0.5, the largest current target set in this constructor.
                if (range == "1A")
                {
                    CalSettings[range].CC_Source_TargetDac1 = "0.5";
                    CalSettings[range].CC_Source_TargetDac2 = "-0.5";
                    CalSettings[range].CC_Measure_TargetDac1 = "0.5";
                    CalSettings[range].CC_Measure_TargetDac2 = "-0.5";
                    CalSettings[range].CV_Low_Limit_TargetDac1 = "0.5";
                    CalSettings[range].CV_Low_Limit_TargetDac2 = "-0.5";
                    CalSettings[range].CV_High_Limit_TargetDac1 = "0.5";
                    CalSettings[range].CV_High_Limit_TargetDac2 = "-0.5";
                }
            }

            // Auxiliary range names from both lists go into the one AuxSettings dictionary with
            // plain defaults. A name found in both lists is overwritten by the second loop, but
            // since both entries are default AuxConfig objects the result is the same.
            foreach (var range in Main.PDRange_Voltage)
            {
                AuxSettings[range] = new AuxConfig();
            }

            foreach (var range in Main.PDRange_Current)
            {
                AuxSettings[range] = new AuxConfig();
            }
        }
    }

    /// <summary>
    /// Per-range auxiliary settings; the default targets "0.1" and "-0.1" are not scaled per range,
    /// because the constructor sets no overrides for AuxSettings.
    /// </summary>
    public class AuxConfig
    {
        /// <summary>
        /// Two settle delays, one sampling delay and an average count, all stored as text; the code
        /// does not state their units.
        /// </summary>
        public string StableDelay { get; set; } = "500";
        public string StableDelay2 { get; set; } = "500";
        public string SamplingDelay { get; set; } = "50";
        public string AverageCount { get; set; } = "10";
        public string TargetDac1 { get; set; } = "0.1";
        public string TargetDac2 { get; set; } = "-0.1";
    }

    /// <summary>
    /// Result record for one range: a base set of Dmm1/Dmm2 and Smu1/Smu2 readings with Ratio and
    /// Offset, then Minus and Plus groups with the same six fields, and ExtraLevels for further
    /// levels. The doubles default to 0, so an untouched result cannot be told apart by value from
    /// a measured zero; Status defaults to empty text.
    /// </summary>
    public class CalResult
    {
        public double Dmm1 { get; set; }
        public double Dmm2 { get; set; }
        public double Smu1 { get; set; }
        public double Smu2 { get; set; }
        public double Ratio { get; set; }
        public double Offset { get; set; }

        public double MinusDmm1 { get; set; }
        public double MinusDmm2 { get; set; }
        public double MinusSmu1 { get; set; }
        public double MinusSmu2 { get; set; }
        public double MinusRatio { get; set; }
        public double MinusOffset { get; set; }

        public double PlusDmm1 { get; set; }
        public double PlusDmm2 { get; set; }
        public double PlusSmu1 { get; set; }
        public double PlusSmu2 { get; set; }
        public double PlusRatio { get; set; }
        public double PlusOffset { get; set; }

        public string Status { get; set; } = "";

        /// <summary>
        /// Starts as an empty list rather than null, so callers can Add to it or enumerate it at
        /// once.
        /// </summary>
        public System.Collections.Generic.List<PlusMinusLevelResult> ExtraLevels { get; set; }
            = new System.Collections.Generic.List<PlusMinusLevelResult>();
    }

    /// <summary>
    /// One entry of CalResult.ExtraLevels, holding the same Minus and Plus groups as CalResult plus
    /// a Level number; nothing here keeps Level unique or ordered within the list.
    /// </summary>
    public class PlusMinusLevelResult
    {
        public int Level { get; set; }

        public double MinusDmm1 { get; set; }
        public double MinusDmm2 { get; set; }
        public double MinusSmu1 { get; set; }
        public double MinusSmu2 { get; set; }
        public double MinusRatio { get; set; }
        public double MinusOffset { get; set; }

        public double PlusDmm1 { get; set; }
        public double PlusDmm2 { get; set; }
        public double PlusSmu1 { get; set; }
        public double PlusSmu2 { get; set; }
        public double PlusRatio { get; set; }
        public double PlusOffset { get; set; }
    }

    /// <summary>
    /// Per-level input record with the same field set as the CC_Source_* and CC_Measure_*
    /// Minus/Plus fields in RangeConfig, plus Level. The Refs default to "0" while targets and
    /// delays default to empty text, so an empty string here is distinct from a zero value.
    /// </summary>
    public class PlusMinusLevelConfig
    {
        public int Level { get; set; }

        public string MinusRef { get; set; } = "0";

        public string PlusRef { get; set; } = "0";

        public string Minus_TargetDac1 { get; set; } = "";
        public string Minus_TargetDac2 { get; set; } = "";
        public string Minus_StableDelay { get; set; } = "";
        public string Minus_StableDelay2 { get; set; } = "";
        public string Plus_TargetDac1 { get; set; } = "";
        public string Plus_TargetDac2 { get; set; } = "";
        public string Plus_StableDelay { get; set; } = "";
        public string Plus_StableDelay2 { get; set; } = "";
    }

    /// <summary>
    /// Outcome of one test point: the Pass flag plus the text fields Reference, Motiv, Allowed,
    /// Error and ErrorPercent, each empty by default.
    /// </summary>
    public class TestPointResult
    {
        public bool Pass { get; set; }
        public string Reference { get; set; } = "";
        public string Motiv { get; set; } = "";
        public string Allowed { get; set; } = "";
        public string Error { get; set; } = "";
        public string ErrorPercent { get; set; } = "";
    }

    /// <summary>
    /// Per-range test plan: timing and averaging text, a tolerance given as a percent and as an
    /// offset (both empty by default), and the points to test. PointCount defaults to 5 while
    /// Points starts empty. Nothing here keeps PointCount equal to Points.Count or PointDelays in
    /// step with Points.
    /// </summary>
    public class TestConfig
    {
        public string StableDelay { get; set; } = "500";
        public string SamplingDelay { get; set; } = "50";
        public string AverageCount { get; set; } = "10";

        public string TolerancePercent { get; set; } = "";
        public string ToleranceOffset { get; set; } = "";

        public int PointCount { get; set; } = 5;
        public List<string> Points { get; set; } = new List<string>();

        /// <summary>
        /// CustomStart, CustomEnd and PointsAreCustom are independent fields; setting the start and
        /// end text does not change the flag.
        /// </summary>
        public string CustomStart { get; set; } = "";
        public string CustomEnd { get; set; } = "";
        public bool PointsAreCustom { get; set; } = false;

        public List<string> PointDelays { get; set; } = new List<string>();

        /// <summary>
        /// Results and OverallResult sit on the same object as the inputs, so a single TestConfig
        /// holds both the plan and an outcome.
        /// </summary>
        public List<TestPointResult> Results { get; set; } = new List<TestPointResult>();
        public string OverallResult { get; set; } = "";
    }

    /// <summary>
    /// Flat record of every calibration parameter for one range name, grouped by name prefix. Each
    /// group has delays, an average count and a TargetDac1/TargetDac2 pair defaulting to
    /// "0.1"/"-0.1". The AppSettings constructor rewrites only the target pairs, so every other
    /// default here applies to all ranges alike.
    /// </summary>
    public class RangeConfig
    {
        /// <summary>
        /// The CV_Source and CV_Measure groups carry a second settle delay, StableDelay2; the CC
        /// limit groups below have only one.
        /// </summary>
        public string CV_Source_2Porbe_StableDelay { get; set; } = "500";
        public string CV_Source_2Porbe_StableDelay2 { get; set; } = "500";
        public string CV_Source_2Porbe_SamplingDelay { get; set; } = "50";
        public string CV_Source_2Porbe_AverageCount { get; set; } = "10";
        public string CV_Source_2Porbe_TargetDac1 { get; set; } = "0.1";
        public string CV_Source_2Porbe_TargetDac2 { get; set; } = "-0.1";

        public string CV_Source_4Porbe_StableDelay { get; set; } = "500";
        public string CV_Source_4Porbe_StableDelay2 { get; set; } = "500";
        public string CV_Source_4Porbe_SamplingDelay { get; set; } = "50";
        public string CV_Source_4Porbe_AverageCount { get; set; } = "10";
        public string CV_Source_4Porbe_TargetDac1 { get; set; } = "0.1";
        public string CV_Source_4Porbe_TargetDac2 { get; set; } = "-0.1";

        public string CV_Measure_2Porbe_StableDelay { get; set; } = "500";
        public string CV_Measure_2Porbe_StableDelay2 { get; set; } = "500";
        public string CV_Measure_2Porbe_SamplingDelay { get; set; } = "50";
        public string CV_Measure_2Porbe_AverageCount { get; set; } = "10";
        public string CV_Measure_2Porbe_TargetDac1 { get; set; } = "0.1";
        public string CV_Measure_2Porbe_TargetDac2 { get; set; } = "-0.1";

        public string CV_Measure_4Porbe_StableDelay { get; set; } = "500";
        public string CV_Measure_4Porbe_StableDelay2 { get; set; } = "500";
        public string CV_Measure_4Porbe_SamplingDelay { get; set; } = "50";
        public string CV_Measure_4Porbe_AverageCount { get; set; } = "10";
        public string CV_Measure_4Porbe_TargetDac1 { get; set; } = "0.1";
        public string CV_Measure_4Porbe_TargetDac2 { get; set; } = "-0.1";

        /// <summary>
        /// CC limit groups, one per Porbe variant and side; their step values are in the LimitStep
        /// fields near the end, not here.
        /// </summary>
        public string CC_Low_Limit_2Porbe_StableDelay { get; set; } = "500";
        public string CC_Low_Limit_2Porbe_SamplingDelay { get; set; } = "50";
        public string CC_Low_Limit_2Porbe_AverageCount { get; set; } = "10";
        public string CC_Low_Limit_2Porbe_TargetDac1 { get; set; } = "0.1";
        public string CC_Low_Limit_2Porbe_TargetDac2 { get; set; } = "-0.1";

        public string CC_Low_Limit_4Porbe_StableDelay { get; set; } = "500";
        public string CC_Low_Limit_4Porbe_SamplingDelay { get; set; } = "50";
        public string CC_Low_Limit_4Porbe_AverageCount { get; set; } = "10";
        public string CC_Low_Limit_4Porbe_TargetDac1 { get; set; } = "0.1";
        public string CC_Low_Limit_4Porbe_TargetDac2 { get; set; } = "-0.1";

        public string CC_High_Limit_2Porbe_StableDelay { get; set; } = "500";
        public string CC_High_Limit_2Porbe_SamplingDelay { get; set; } = "50";
        public string CC_High_Limit_2Porbe_AverageCount { get; set; } = "10";
        public string CC_High_Limit_2Porbe_TargetDac1 { get; set; } = "0.1";
        public string CC_High_Limit_2Porbe_TargetDac2 { get; set; } = "-0.1";

        public string CC_High_Limit_4Porbe_StableDelay { get; set; } = "500";
        public string CC_High_Limit_4Porbe_SamplingDelay { get; set; } = "50";
        public string CC_High_Limit_4Porbe_AverageCount { get; set; } = "10";
        public string CC_High_Limit_4Porbe_TargetDac1 { get; set; } = "0.1";
        public string CC_High_Limit_4Porbe_TargetDac2 { get; set; } = "-0.1";

        /// <summary>
        /// The CC_Source and CC_Measure groups follow the CV_Source layout, including StableDelay2,
        /// but have no Porbe split.
        /// </summary>
        public string CC_Source_StableDelay { get; set; } = "500";
        public string CC_Source_StableDelay2 { get; set; } = "500";
        public string CC_Source_SamplingDelay { get; set; } = "50";
        public string CC_Source_AverageCount { get; set; } = "10";
        public string CC_Source_TargetDac1 { get; set; } = "0.1";
        public string CC_Source_TargetDac2 { get; set; } = "-0.1";

        public string CC_Measure_StableDelay { get; set; } = "500";
        public string CC_Measure_StableDelay2 { get; set; } = "500";
        public string CC_Measure_SamplingDelay { get; set; } = "50";
        public string CC_Measure_AverageCount { get; set; } = "10";
        public string CC_Measure_TargetDac1 { get; set; } = "0.1";
        public string CC_Measure_TargetDac2 { get; set; } = "-0.1";

        /// <summary>
        /// Base-level Minus/Plus settings for CC_Measure, with the same fields as
        /// PlusMinusLevelConfig minus Level; MinusRef/PlusRef default to "0" and the rest to empty
        /// text.
        /// </summary>
        public string CC_Measure_MinusRef { get; set; } = "0";
        public string CC_Measure_PlusRef { get; set; } = "0";
        public string CC_Measure_Minus_TargetDac1 { get; set; } = "";
        public string CC_Measure_Minus_TargetDac2 { get; set; } = "";
        public string CC_Measure_Minus_StableDelay { get; set; } = "";
        public string CC_Measure_Minus_StableDelay2 { get; set; } = "";
        public string CC_Measure_Plus_TargetDac1 { get; set; } = "";
        public string CC_Measure_Plus_TargetDac2 { get; set; } = "";
        public string CC_Measure_Plus_StableDelay { get; set; } = "";
        public string CC_Measure_Plus_StableDelay2 { get; set; } = "";

        /// <summary>
        /// The same base-level Minus/Plus layout for CC_Source, with matching defaults.
        /// </summary>
        public string CC_Source_MinusRef { get; set; } = "0";
        public string CC_Source_PlusRef { get; set; } = "0";
        public string CC_Source_Minus_TargetDac1 { get; set; } = "";
        public string CC_Source_Minus_TargetDac2 { get; set; } = "";
        public string CC_Source_Minus_StableDelay { get; set; } = "";
        public string CC_Source_Minus_StableDelay2 { get; set; } = "";
        public string CC_Source_Plus_TargetDac1 { get; set; } = "";
        public string CC_Source_Plus_TargetDac2 { get; set; } = "";
        public string CC_Source_Plus_StableDelay { get; set; } = "";
        public string CC_Source_Plus_StableDelay2 { get; set; } = "";

        /// <summary>
        /// Further levels beyond the base Minus/Plus fields; both lists start empty rather than
        /// null.
        /// </summary>
        public List<PlusMinusLevelConfig> CC_Source_ExtraLevels { get; set; }
            = new List<PlusMinusLevelConfig>();

        public List<PlusMinusLevelConfig> CC_Measure_ExtraLevels { get; set; }
            = new List<PlusMinusLevelConfig>();

        /// <summary>
        /// CV limit groups, set by the constructor for current ranges; unlike the CC limit groups,
        /// they have no Porbe split.
        /// </summary>
        public string CV_Low_Limit_StableDelay { get; set; } = "500";
        public string CV_Low_Limit_SamplingDelay { get; set; } = "50";
        public string CV_Low_Limit_AverageCount { get; set; } = "10";
        public string CV_Low_Limit_TargetDac1 { get; set; } = "0.1";
        public string CV_Low_Limit_TargetDac2 { get; set; } = "-0.1";

        public string CV_High_Limit_StableDelay { get; set; } = "500";
        public string CV_High_Limit_SamplingDelay { get; set; } = "50";
        public string CV_High_Limit_AverageCount { get; set; } = "10";
        public string CV_High_Limit_TargetDac1 { get; set; } = "0.1";
        public string CV_High_Limit_TargetDac2 { get; set; } = "-0.1";

        /// <summary>
        /// One LimitStep value per limit group above, six in all (four CC and two CV), each
        /// defaulting to "0".
        /// </summary>
        public string CC_Low_Limit_2Porbe_LimitStep { get; set; } = "0";
        public string CC_Low_Limit_4Porbe_LimitStep { get; set; } = "0";
        public string CC_High_Limit_2Porbe_LimitStep { get; set; } = "0";
        public string CC_High_Limit_4Porbe_LimitStep { get; set; } = "0";
        public string CV_Low_Limit_LimitStep { get; set; } = "0";
        public string CV_High_Limit_LimitStep { get; set; } = "0";

        /// <summary>
        /// Per-range Nplc text for the three measure groups, default "1"; these are separate from
        /// the int Nplc index fields in AppSettings.
        /// </summary>
        public string CV_Measure_2Porbe_Nplc { get; set; } = "1";
        public string CV_Measure_4Porbe_Nplc { get; set; } = "1";
        public string CC_Measure_Nplc { get; set; } = "1";
    }
}
