/*
 * Describes calibration work items and builds the row tables shown for them. CalibrationItem pairs
 * a range name with a CalCategory and derives everything else from that category: CV or CC mode,
 * probe count, whether a voltage range applies, whether the SMU is read, and the plus/minus
 * command names. CalRow and CalSection are the display model, in which a section starts with a
 * header row carrying its title, followed by label/value rows. CalGenerator fills sections from a
 * RangeConfig, putting configured delays, average count and DAC targets into values and leaving
 * result rows blank.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SMU_Auto_Cailbration
{
    /// <summary>
    /// Settable properties hold per-step settings and results. The read-only ones are computed from
    /// Category, RangeName and MeasureOverride, so changing Category changes mode, probe and
    /// command choices together.
    /// </summary>
    public class CalibrationItem
    {
        public string RangeName { get; set; }
        public CalCategory Category { get; set; }
        /// <summary>
        /// The range goes in brackets before the enum name, so RangeName "2nA" with CC_Source gives
        /// "[2nA] CC_Source".
        /// </summary>
        public string DisplayName => $"[{RangeName}] {Category}";

        /// <summary>
        /// Delays and average count are plain ints with no range check here, and the DAC targets
        /// stay strings.
        /// </summary>
        public int SourceDelay { get; set; }
        public int SourceDelay2 { get; set; }
        public int SamplingDelay { get; set; }
        public int AverageCount { get; set; }
        public string TargetDac1 { get; set; }
        public string TargetDac2 { get; set; }

        // 오차 보정 결과값 (Calibration Result)
        public double Dmm1 { get; set; }
        public double Dmm2 { get; set; }
        public double Smu1 { get; set; }
        public double Smu2 { get; set; }
        public double Ratio { get; set; }
        public double Offset { get; set; }

        /// <summary>
        /// Minus and plus result sets parallel the single-point results above and the fields of
        /// PlusMinusLevel.
        /// </summary>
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

        /// <summary>
        /// True only for CC_Source or CC_Measure on the exact strings "200pA" or "2nA". The string
        /// comparison is ordinal and case-sensitive, so "2na" or "2 nA" does not match.
        /// </summary>
        public bool UsesPlusMinusExtension =>
        (Category == CalCategory.CC_Source || Category == CalCategory.CC_Measure) &&
        (RangeName == "200pA" || RangeName == "2nA");

        /// <summary>
        /// All three command names follow ReadsSmu, so a MeasureOverride switches them too. For
        /// example, CC_Measure reads the SMU and gets "caliref", "calimin" and "calipin", while
        /// CC_Source gets "calccref", "calccmamp" and "calccpamp".
        /// </summary>
        public string PlusMinusRefCmd => ReadsSmu ? "caliref" : "calccref";
        public string PlusMinusMinusCmd => ReadsSmu ? "calimin" : "calccmamp";
        public string PlusMinusPlusCmd => ReadsSmu ? "calipin" : "calccpamp";

        public string LimitStep { get; set; }

        /// <summary>
        /// Covers the four CC limit categories in both probe modes plus the two CV limits.
        /// IsHighLimit is the high subset, so a low limit is IsLimit &amp;&amp; !IsHighLimit.
        /// </summary>
        public bool IsLimit => Category == CalCategory.CC_Low_Limit_2P ||
                   Category == CalCategory.CC_Low_Limit_4P ||
                   Category == CalCategory.CC_High_Limit_2P ||
                   Category == CalCategory.CC_High_Limit_4P ||
                   Category == CalCategory.CV_Low_Limit ||
                   Category == CalCategory.CV_High_Limit;

        public bool IsHighLimit => Category == CalCategory.CC_High_Limit_2P ||
                           Category == CalCategory.CC_High_Limit_4P ||
                           Category == CalCategory.CV_High_Limit;

        /// <summary>
        /// IsMeasure and IsSource depend on Category alone, unlike ReadsSmu, and limit categories
        /// are neither.
        /// </summary>
        public bool IsMeasure => Category == CalCategory.CC_Measure ||
                   Category == CalCategory.CV_Measure_2P ||
                   Category == CalCategory.CV_Measure_4P;

        public bool IsSource => Category == CalCategory.CC_Source ||
                   Category == CalCategory.CV_Source_2P ||
                   Category == CalCategory.CV_Source_4P;

        /// <summary>
        /// Every CV_ category maps to CalMode.CV, while the CC_ categories and any unlisted value
        /// fall through to CC.
        /// </summary>
        public CalMode Mode
        {
            get
            {
                switch (Category)
                {
                    case CalCategory.CV_Measure_2P:
                    case CalCategory.CV_Measure_4P:
                    case CalCategory.CV_Source_2P:
                    case CalCategory.CV_Source_4P:
                    case CalCategory.CV_Low_Limit:
                    case CalCategory.CV_High_Limit:

                        return CalMode.CV;

                    case CalCategory.CC_Measure:
                    case CalCategory.CC_Source:
                    case CalCategory.CC_Low_Limit_2P:
                    case CalCategory.CC_Low_Limit_4P:
                    case CalCategory.CC_High_Limit_2P:
                    case CalCategory.CC_High_Limit_4P:
                    default:
                        return CalMode.CC;
                }
            }
        }

        /// <summary>
        /// True for the four CV source/measure categories and the four CC limit categories.
        /// CC_Source, CC_Measure and both CV limits return false, so MeasuresCurrent treats them as
        /// current steps.
        /// </summary>
        public bool UsesVoltageRange
        {
            get
            {
                switch (Category)
                {
                    case CalCategory.CV_Source_2P: return true;
                    case CalCategory.CV_Source_4P: return true;
                    case CalCategory.CV_Measure_2P: return true;
                    case CalCategory.CV_Measure_4P: return true;
                    case CalCategory.CC_Low_Limit_2P: return true;
                    case CalCategory.CC_Low_Limit_4P: return true;
                    case CalCategory.CC_High_Limit_2P: return true;
                    case CalCategory.CC_High_Limit_4P: return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// A plain negation, so any category outside the listed cases also counts as measuring
        /// current.
        /// </summary>
        public bool MeasuresCurrent => !UsesVoltageRange;

        /// <summary>
        /// Null lets ReadsSmu follow the category, while true or false forces it.
        /// </summary>
        public bool? MeasureOverride { get; set; } = null;

        /// <summary>
        /// The override wins when set. Otherwise only the three measure categories return true, and
        /// sources and limits return false. For example, CV_Source_2P with MeasureOverride = true
        /// reads the SMU and picks the cali command names.
        /// </summary>
        public bool ReadsSmu
        {
            get
            {
                if (MeasureOverride != null)
                    return (bool)MeasureOverride;

                switch (Category)
                {
                    case CalCategory.CV_Measure_2P:
                    case CalCategory.CV_Measure_4P:
                    case CalCategory.CC_Measure:
                        return true;
                    case CalCategory.CC_Low_Limit_2P:
                    case CalCategory.CC_Low_Limit_4P:
                    case CalCategory.CC_High_Limit_2P:
                    case CalCategory.CC_High_Limit_4P:
                    case CalCategory.CV_Source_2P:
                    case CalCategory.CV_Source_4P:
                    case CalCategory.CC_Source:
                    case CalCategory.CV_Low_Limit:
                    case CalCategory.CV_High_Limit:
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Two- or four-probe comes from the _2P/_4P suffix. CC_Source, CC_Measure and the CV
        /// limits have none and return ProbeMode.None.
        /// </summary>
        public ProbeMode Probe
        {
            get
            {

                switch (Category)
                {
                    case CalCategory.CV_Source_2P:
                    case CalCategory.CV_Measure_2P:
                    case CalCategory.CC_Low_Limit_2P:
                    case CalCategory.CC_High_Limit_2P:
                        return ProbeMode.TwoProbe;

                    case CalCategory.CV_Source_4P:
                    case CalCategory.CV_Measure_4P:
                    case CalCategory.CC_Low_Limit_4P:
                    case CalCategory.CC_High_Limit_4P:
                        return ProbeMode.FourProbe;

                    default:
                        return ProbeMode.None;
                }
            }
        }

        /// <summary>
        /// The twelve categories in the switch return true, and only a value outside them reaches
        /// false.
        /// </summary>
        public bool IsImplemented
        {
            get
            {
                switch (Category)
                {
                    case CalCategory.CV_Source_2P:
                    case CalCategory.CV_Source_4P:
                    case CalCategory.CV_Measure_2P:
                    case CalCategory.CV_Measure_4P:
                    case CalCategory.CC_Low_Limit_2P:
                    case CalCategory.CC_Low_Limit_4P:
                    case CalCategory.CC_High_Limit_2P:
                    case CalCategory.CC_High_Limit_4P:
                    case CalCategory.CC_Source:
                    case CalCategory.CC_Measure:
                    case CalCategory.CV_Low_Limit:
                    case CalCategory.CV_High_Limit:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// First-level plus/minus defaults: references "0", DAC targets "0.1" and "-0.1", and
        /// delays of 500, matching PlusMinusLevel.
        /// </summary>
        public string MinusRef { get; set; } = "0";
        public string PlusRef { get; set; } = "0";
        public string MinusTargetDac1 { get; set; } = "0.1";
        public string MinusTargetDac2 { get; set; } = "-0.1";
        public int MinusSourceDelay { get; set; } = 500;
        public int MinusSourceDelay2 { get; set; } = 500;
        public string PlusTargetDac1 { get; set; } = "0.1";
        public string PlusTargetDac2 { get; set; } = "-0.1";
        public int PlusSourceDelay { get; set; } = 500;
        public int PlusSourceDelay2 { get; set; } = 500;
        /// <summary>
        /// Levels beyond the first, which start as an empty list rather than null.
        /// </summary>
        public List<PlusMinusLevel> ExtraLevels { get; set; } = new List<PlusMinusLevel>();


        /// <summary>
        /// AuxType defaults to null rather than an empty string, so readers must check for null.
        /// </summary>
        public string AuxType { get; set; } = null;
        /// <summary>
        /// New items start selected with Status "Ready".
        /// </summary>
        public bool IsSelected { get; set; } = true;
        public string Status { get; set; } = "Ready";
    }

    /// <summary>
    /// One line of a section. A header row has the section title as Label, an empty Value and
    /// IsHeader set.
    /// </summary>
    public class CalRow
    {
        public string Label { get; set; }
        public string Value { get; set; }
        public bool IsHeader { get; set; }

        public CalRow(string label, string value, bool isHeader = false)
        {
            Label = label; Value = value; IsHeader = isHeader;
        }
    }
    /// <summary>
    /// Range is kept separately from Title, which also embeds it. Rows starts empty and each
    /// generator adds the header first.
    /// </summary>
    public class CalSection
    {
        public string Title { get; set; }
        public string Range { get; set; }
        public List<CalRow> Rows { get; set; } = new List<CalRow>();

        public CalSection(string title, string range)
        {
            Title = title; Range = range;
        }
    }

    /// <summary>
    /// Each method returns a new section: a header row repeating the title, then Delay, Sampling
    /// Delay and Average Count, then each DAC source target followed by blank result rows, then
    /// blank Ratio and Offset. CV measure, CC measure and CC limit sections put a blank DAC Measure
    /// row before each DMM row, giving header plus 11 rows. CV source, CC source and CV limit
    /// sections have no DAC Measure rows, giving header plus 9.
    /// </summary>
    public static class CalGenerator
    {
        /// <summary>
        /// Only the exact probe string "2probe" uses the 2-probe fields. Anything else, including
        /// "" or "4probe", reads the CV_Source_4Porbe_ fields. The probe text also enters the
        /// title, so range "2V" with "2probe" gives "--- CV Source (2probe) 2V Range ---".
        /// </summary>
        public static CalSection CreateCVSourceSection(string range, string probe, RangeConfig config)
        {
            var sec = new CalSection($"--- CV Source ({probe}) {range} Range ---", range);
            sec.Rows.Add(new CalRow(sec.Title, "", true));

            if (probe == "2probe")
            {
                sec.Rows.Add(new CalRow("Delay", config.CV_Source_2Porbe_StableDelay));
                sec.Rows.Add(new CalRow("Sampling Delay", config.CV_Source_2Porbe_SamplingDelay));
                sec.Rows.Add(new CalRow("Average Count", config.CV_Source_2Porbe_AverageCount));
                sec.Rows.Add(new CalRow("DAC Source 1", config.CV_Source_2Porbe_TargetDac1));
                // Left blank to receive the DMM reading for the first target.
                sec.Rows.Add(new CalRow("DMM 1", ""));
                sec.Rows.Add(new CalRow("DAC Source 2", config.CV_Source_2Porbe_TargetDac2));
                sec.Rows.Add(new CalRow("DMM 2", ""));
                // Ratio and Offset start blank and are derived from the two points.
                sec.Rows.Add(new CalRow("Ratio", ""));
                sec.Rows.Add(new CalRow("Offset", ""));
            }
            else
            {
                sec.Rows.Add(new CalRow("Delay", config.CV_Source_4Porbe_StableDelay));
                sec.Rows.Add(new CalRow("Sampling Delay", config.CV_Source_4Porbe_SamplingDelay));
                sec.Rows.Add(new CalRow("Average Count", config.CV_Source_4Porbe_AverageCount));
                sec.Rows.Add(new CalRow("DAC Source 1", config.CV_Source_4Porbe_TargetDac1));
                sec.Rows.Add(new CalRow("DMM 1", ""));
                sec.Rows.Add(new CalRow("DAC Source 2", config.CV_Source_4Porbe_TargetDac2));
                sec.Rows.Add(new CalRow("DMM 2", ""));
                sec.Rows.Add(new CalRow("Ratio", ""));
                sec.Rows.Add(new CalRow("Offset", ""));
            }

            return sec;
        }

        /// <summary>
        /// Uses the same probe test as the source section, so only "2probe" selects the
        /// CV_Measure_2Porbe_ settings.
        /// </summary>
        public static CalSection CreateCVMeasureSection(string range, string probe, RangeConfig config)
        {
            var sec = new CalSection($"--- CV Measure ({probe}) {range} Range ---", range);
            sec.Rows.Add(new CalRow(sec.Title, "", true));

            if (probe == "2probe")
            {
                sec.Rows.Add(new CalRow("Delay", config.CV_Measure_2Porbe_StableDelay));
                sec.Rows.Add(new CalRow("Sampling Delay", config.CV_Measure_2Porbe_SamplingDelay));
                sec.Rows.Add(new CalRow("Average Count", config.CV_Measure_2Porbe_AverageCount));
                sec.Rows.Add(new CalRow("DAC Source 1", config.CV_Measure_2Porbe_TargetDac1));
                // The DAC Measure row sits between the source target and the DMM reading for each
                // point.
                sec.Rows.Add(new CalRow("DAC Measure 1", ""));
                sec.Rows.Add(new CalRow("DMM 1", ""));
                sec.Rows.Add(new CalRow("DAC Source 2", config.CV_Measure_2Porbe_TargetDac2));
                sec.Rows.Add(new CalRow("DAC Measure 2", ""));
                sec.Rows.Add(new CalRow("DMM 2", ""));
                sec.Rows.Add(new CalRow("Ratio", ""));
                sec.Rows.Add(new CalRow("Offset", ""));
            }
            else
            {
                sec.Rows.Add(new CalRow("Delay", config.CV_Measure_4Porbe_StableDelay));
                sec.Rows.Add(new CalRow("Sampling Delay", config.CV_Measure_4Porbe_SamplingDelay));
                sec.Rows.Add(new CalRow("Average Count", config.CV_Measure_4Porbe_AverageCount));
                sec.Rows.Add(new CalRow("DAC Source 1", config.CV_Measure_4Porbe_TargetDac1));
                sec.Rows.Add(new CalRow("DAC Measure 1", ""));
                sec.Rows.Add(new CalRow("DMM 1", ""));
                sec.Rows.Add(new CalRow("DAC Source 2", config.CV_Measure_4Porbe_TargetDac2));
                sec.Rows.Add(new CalRow("DAC Measure 2", ""));
                sec.Rows.Add(new CalRow("DMM 2", ""));
                sec.Rows.Add(new CalRow("Ratio", ""));
                sec.Rows.Add(new CalRow("Offset", ""));
            }

            return sec;
        }





        /// <summary>
        /// Takes no probe argument and reads only the CC_Low_Limit_2Porbe_ settings, and the title
        /// carries no probe label.
        /// </summary>
        public static CalSection CreateCCLowLimitSection(string range, RangeConfig config)
        {
            var sec = new CalSection($"--- CC Low Limit {range} Range ---", range);
            sec.Rows.Add(new CalRow(sec.Title, "", true));

            sec.Rows.Add(new CalRow("Delay", config.CC_Low_Limit_2Porbe_StableDelay));
            sec.Rows.Add(new CalRow("Sampling Delay", config.CC_Low_Limit_2Porbe_SamplingDelay));
            sec.Rows.Add(new CalRow("Average Count", config.CC_Low_Limit_2Porbe_AverageCount));
            sec.Rows.Add(new CalRow("DAC Source 1", config.CC_Low_Limit_2Porbe_TargetDac1));
            sec.Rows.Add(new CalRow("DAC Measure 1", ""));
            sec.Rows.Add(new CalRow("DMM 1", ""));
            sec.Rows.Add(new CalRow("DAC Source 2", config.CC_Low_Limit_2Porbe_TargetDac2));
            sec.Rows.Add(new CalRow("DAC Measure 2", ""));
            sec.Rows.Add(new CalRow("DMM 2", ""));
            sec.Rows.Add(new CalRow("Ratio", ""));
            sec.Rows.Add(new CalRow("Offset", ""));


            return sec;
        }

        /// <summary>
        /// Like the low limit section, it reads only the CC_High_Limit_2Porbe_ settings and has no
        /// probe argument.
        /// </summary>
        public static CalSection CreateCCHighLimitSection(string range, RangeConfig config)
        {
            var sec = new CalSection($"--- CC High Limit {range} Range ---", range);
            sec.Rows.Add(new CalRow(sec.Title, "", true));

            sec.Rows.Add(new CalRow("Delay", config.CC_High_Limit_2Porbe_StableDelay));
            sec.Rows.Add(new CalRow("Sampling Delay", config.CC_High_Limit_2Porbe_SamplingDelay));
            sec.Rows.Add(new CalRow("Average Count", config.CC_High_Limit_2Porbe_AverageCount));
            sec.Rows.Add(new CalRow("DAC Source 1", config.CC_High_Limit_2Porbe_TargetDac1));
            sec.Rows.Add(new CalRow("DAC Measure 1", ""));
            sec.Rows.Add(new CalRow("DMM 1", ""));
            sec.Rows.Add(new CalRow("DAC Source 2", config.CC_High_Limit_2Porbe_TargetDac2));
            sec.Rows.Add(new CalRow("DAC Measure 2", ""));
            sec.Rows.Add(new CalRow("DMM 2", ""));
            sec.Rows.Add(new CalRow("Ratio", ""));
            sec.Rows.Add(new CalRow("Offset", ""));


            return sec;
        }

        /// <summary>
        /// Source shape, with no DAC Measure rows, using the CC_Source_ settings.
        /// </summary>
        public static CalSection CreateCCSourceSection(string range, RangeConfig config)
        {
            var sec = new CalSection($"--- CC Source {range} Range ---", range);
            sec.Rows.Add(new CalRow(sec.Title, "", true));

            sec.Rows.Add(new CalRow("Delay", config.CC_Source_StableDelay));
            sec.Rows.Add(new CalRow("Sampling Delay", config.CC_Source_SamplingDelay));
            sec.Rows.Add(new CalRow("Average Count", config.CC_Source_AverageCount));
            sec.Rows.Add(new CalRow("DAC Source 1", config.CC_Source_TargetDac1));
            sec.Rows.Add(new CalRow("DMM 1", ""));
            sec.Rows.Add(new CalRow("DAC Source 2", config.CC_Source_TargetDac2));
            sec.Rows.Add(new CalRow("DMM 2", ""));
            sec.Rows.Add(new CalRow("Ratio", ""));
            sec.Rows.Add(new CalRow("Offset", ""));


            return sec;
        }

        /// <summary>
        /// Measure shape with DAC Measure rows, using the CC_Measure_ settings.
        /// </summary>
        public static CalSection CreateCCMeasureSection(string range, RangeConfig config)
        {
            var sec = new CalSection($"--- CC Measure {range} Range ---", range);
            sec.Rows.Add(new CalRow(sec.Title, "", true));

            sec.Rows.Add(new CalRow("Delay", config.CC_Measure_StableDelay));
            sec.Rows.Add(new CalRow("Sampling Delay", config.CC_Measure_SamplingDelay));
            sec.Rows.Add(new CalRow("Average Count", config.CC_Measure_AverageCount));
            sec.Rows.Add(new CalRow("DAC Source 1", config.CC_Measure_TargetDac1));
            sec.Rows.Add(new CalRow("DAC Measure 1", ""));
            sec.Rows.Add(new CalRow("DMM 1", ""));
            sec.Rows.Add(new CalRow("DAC Source 2", config.CC_Measure_TargetDac2));
            sec.Rows.Add(new CalRow("DAC Measure 2", ""));
            sec.Rows.Add(new CalRow("DMM 2", ""));
            sec.Rows.Add(new CalRow("Ratio", ""));
            sec.Rows.Add(new CalRow("Offset", ""));


            return sec;
        }

        /// <summary>
        /// The title says Low Limit Source, and the rows follow the source shape from the
        /// CV_Low_Limit_ settings.
        /// </summary>
        public static CalSection CreateCVLowLimitSection(string range, RangeConfig config)
        {
            var sec = new CalSection($"--- CV Low Limit Source {range} Range ---", range);
            sec.Rows.Add(new CalRow(sec.Title, "", true));

            sec.Rows.Add(new CalRow("Delay", config.CV_Low_Limit_StableDelay));
            sec.Rows.Add(new CalRow("Sampling Delay", config.CV_Low_Limit_SamplingDelay));
            sec.Rows.Add(new CalRow("Average Count", config.CV_Low_Limit_AverageCount));
            sec.Rows.Add(new CalRow("DAC Source 1", config.CV_Low_Limit_TargetDac1));
            sec.Rows.Add(new CalRow("DMM 1", ""));
            sec.Rows.Add(new CalRow("DAC Source 2", config.CV_Low_Limit_TargetDac2));
            sec.Rows.Add(new CalRow("DMM 2", ""));
            sec.Rows.Add(new CalRow("Ratio", ""));
            sec.Rows.Add(new CalRow("Offset", ""));


            return sec;
        }

        /// <summary>
        /// Same shape as the low limit section, filled from the CV_High_Limit_ settings.
        /// </summary>
        public static CalSection CreateCVHighLimitSection(string range, RangeConfig config)
        {
            var sec = new CalSection($"--- CV High Limit Source {range} Range ---", range);
            sec.Rows.Add(new CalRow(sec.Title, "", true));

            sec.Rows.Add(new CalRow("Delay", config.CV_High_Limit_StableDelay));
            sec.Rows.Add(new CalRow("Sampling Delay", config.CV_High_Limit_SamplingDelay));
            sec.Rows.Add(new CalRow("Average Count", config.CV_High_Limit_AverageCount));
            sec.Rows.Add(new CalRow("DAC Source 1", config.CV_High_Limit_TargetDac1));
            sec.Rows.Add(new CalRow("DMM 1", ""));
            sec.Rows.Add(new CalRow("DAC Source 2", config.CV_High_Limit_TargetDac2));
            sec.Rows.Add(new CalRow("DMM 2", ""));
            sec.Rows.Add(new CalRow("Ratio", ""));
            sec.Rows.Add(new CalRow("Offset", ""));


            return sec;
        }

    }
}
