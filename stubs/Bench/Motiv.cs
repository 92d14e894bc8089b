// Stand-in bench: the MOTiV source-measure unit (text lines over TCP), answering the words of SMU_Auto_Cailbration.Command plus the identity and cal words.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Bench
{
    /// <summary>
    /// One reply line per line received: "OK" for a setting, the value for a query, and
    /// "ERR &lt;reason&gt;: &lt;line&gt;" for a word, argument count, number or range index it does not know
    /// (the state is then left as it was). Its output drives <see cref="Wiring.Output"/> with the
    /// MOTiV's own source error; its readings carry its own measure error.
    /// </summary>
    public sealed class Motiv : LineServer
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // Full scale per range index: voltage "1".."4", current hex "1".."B" (200pA … 1A), PD 1..3.
        private static readonly double[] VoltageScale = { 0.2, 2, 20, 200 };
        private static readonly double[] CurrentScale = { 2e-10, 2e-9, 2e-8, 1e-7, 1e-6, 1e-5, 1e-4, 1e-3, 1e-2, 1e-1, 1 };
        private static readonly double[] PdVoltageScale = { 0.01, 0.1, 1 };
        private static readonly double[] PdCurrentScale = { 1e-4, 1e-3, 1e-2 };

        private static readonly Regex CalWord = new Regex(
            @"^(calcvamp[24]|calvin[24]|calccamp|caliin|calccllim|calcchlim|calcvllim|calcvhlim|calpdvin|calpdiin"
            + @"|(caliref|calccref|calimin|calccmamp|calipin|calccpamp)\d*)$");
        private static readonly Regex NplcWord = new Regex(@"^:SENS:(VOLT|VOLTAGE|CURR|CURRENT|PD):NPLC(\?)?$");

        private readonly Wiring wiring;
        private readonly object sync = new object();

        private bool output, sourceVoltage = true, fourProbe, pdVoltage = true;
        private int voltageRange = 4, currentRange = 11, pdRange = 1;
        // dac2..dac3 = the window (low, high) on the quantity not sourced; open until set.
        private double dac0, dac2 = double.NegativeInfinity, dac3 = double.PositiveInfinity;
        private readonly Dictionary<string, double> nplc = new Dictionary<string, double> { { "VOLT", 1 }, { "CURR", 1 }, { "PD", 1 } };
        private string fwver = "MOTiV SMU FW 1.00 0";   // 5th token = model code (0 = M525)
        private string serial = "MT0001", calDate = "250101", mac = "00:11:22:33:44:55", usbId = "1234 0001";

        /// <summary>Coefficient lines received since the last calinit: "&lt;cmd&gt; &lt;idx&gt;" → "&lt;slope&gt; &lt;offset&gt;".</summary>
        public readonly ConcurrentDictionary<string, string> Coefficients = new ConcurrentDictionary<string, string>();

        /// <summary>What the last "save" wrote to EEPROM (a copy of <see cref="Coefficients"/>).</summary>
        public IDictionary<string, string> Saved { get; private set; } = new Dictionary<string, string>();

        /// <summary>A line starting with this is answered "ERR refused" (a device fault; null: none).</summary>
        public volatile string Refuse;

        public Motiv(Wiring wiring, int port) : base(port)
        {
            this.wiring = wiring;
        }

        protected override string Answer(string line)
        {
            string[] t = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            void Args(int count)
            {
                if (t.Length != count + 1) throw new FormatException("wrong argument count");
            }
            string One()
            {
                Args(1);
                return t[1];
            }
            try
            {
                lock (sync)
                {
                    if (t.Length == 0) throw new FormatException("empty line");
                    if (Refuse != null && line.StartsWith(Refuse)) throw new FormatException("refused");
                    string word = t[0].ToUpperInvariant();
                    Match m = NplcWord.Match(word);
                    if (m.Success)
                    {
                        string ch = m.Groups[1].Value.Substring(0, Math.Min(4, m.Groups[1].Value.Length));
                        if (m.Groups[2].Success) { Args(0); return nplc[ch].ToString("R", Inv); }
                        nplc[ch] = Number(One());
                        return "OK";
                    }
                    if (CalWord.IsMatch(t[0]))
                    {
                        Args(3);
                        Index(t[1], 16, CurrentScale.Length);
                        Number(t[2]);
                        Number(t[3]);
                        Coefficients[t[0] + " " + t[1]] = t[2] + " " + t[3];
                        return "OK";
                    }
                    switch (word)
                    {
                        case "DAC0": dac0 = Number(One()); break;
                        case "DAC2": dac2 = Number(One()); break;
                        case "DAC3": dac3 = Number(One()); break;
                        case ":OUTP": output = OnOff(One()); break;
                        case ":OUTP?": Args(0); return output ? "1" : "0";
                        case ":SOUR:FUNC": sourceVoltage = VoltCurr(One()); break;
                        case ":SENS:RSEN": fourProbe = OnOff(One()); break;
                        case ":VOLT:RANG": voltageRange = Index(One(), 10, VoltageScale.Length); break;
                        case ":VOLT:RANG?": Args(0); return voltageRange.ToString();
                        case ":CURR:RANG": currentRange = Index(One(), 16, CurrentScale.Length); break;
                        case ":CURR:RANG?": Args(0); return currentRange.ToString("X");
                        case ":SOUR:VOLT:ILIM":
                        case ":SOUR:CURR:VLIM": dac3 = Number(One()); dac2 = -dac3; break;   // compliance = a window ±limit
                        case ":SENS:PD:FUNC": pdVoltage = VoltCurr(One()); break;
                        case ":SENS:PD:RANG": pdRange = Index(One(), 10, 3); break;
                        case ":MEAS:VOLT?":
                        case ":READ:VOLT?": Args(0); return Reading(Truth(false), VoltageScale[voltageRange - 1]);
                        case ":MEAS:CURR?":
                        case ":READ:CURR?": Args(0); return Reading(Truth(false), CurrentScale[currentRange - 1]);
                        case ":MEAS:PD?":
                        case ":READ:PD?": Args(0); return Reading(Truth(true), (pdVoltage ? PdVoltageScale : PdCurrentScale)[pdRange - 1]);
                        case "FWVER": Args(0); return fwver;
                        case "FWSERIAL": if (t.Length == 1) return serial; serial = One(); break;
                        case "MACADDR": if (t.Length == 1) return mac; mac = One(); break;
                        case "USBID": if (t.Length == 1) return usbId; Args(2); usbId = t[1] + " " + t[2]; break;
                        case "CALDATE":
                            if (t.Length == 1) return calDate;
                            if (!Regex.IsMatch(One(), @"^\d{6}$")) throw new FormatException("date is not yyMMdd");
                            calDate = t[1];
                            break;
                        case "SAVE": Args(0); Saved = new Dictionary<string, string>(Coefficients); break;
                        case "CALINIT": Args(0); Coefficients.Clear(); break;
                        default: throw new FormatException("unknown command");
                    }
                    UpdateOutput();
                    return "OK";
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
            {
                return "ERR " + ex.Message + ": " + line;
            }
        }

        // True output = dac0 × source gain + source offset × full scale of the sourced range; 0 while off.
        // The bench load maps the sourced range's full scale onto the other range's. When that other quantity would leave
        // the dac2..dac3 window it is held at the edge (with the same source error), and the held level is the output.
        private void UpdateOutput()
        {
            double vScale = VoltageScale[voltageRange - 1], iScale = CurrentScale[currentRange - 1];
            double level = dac0 * Wiring.MotivSourceGain + Wiring.MotivSourceOffset * (sourceVoltage ? vScale : iScale);
            double other = sourceVoltage ? level * iScale / vScale : level * vScale / iScale;
            double held = Math.Min(Math.Max(other, dac2), dac3);
            if (held != other) level = held * Wiring.MotivSourceGain + Wiring.MotivSourceOffset * (sourceVoltage ? iScale : vScale);
            lock (wiring.Sync)
            {
                wiring.Output = output ? level : 0;
            }
        }

        private double Truth(bool pd)
        {
            lock (wiring.Sync)
            {
                return pd ? wiring.SmuLevel : wiring.Output;
            }
        }

        private static string Reading(double truth, double fullScale)
        {
            return (truth * Wiring.MotivMeasureGain + Wiring.MotivMeasureOffset * fullScale).ToString("R", Inv);
        }

        private static double Number(string s) => double.Parse(s, NumberStyles.Float, Inv);

        private static int Index(string s, int radix, int count)
        {
            int i = Convert.ToInt32(s, radix);
            if (i < 1 || i > count) throw new FormatException("range index out of table");
            return i;
        }

        private static bool OnOff(string s)
        {
            switch (s.ToUpperInvariant())
            {
                case "ON": return true;
                case "OFF": return false;
                default: throw new FormatException("expected ON or OFF");
            }
        }

        private static bool VoltCurr(string s)
        {
            switch (s.ToUpperInvariant())
            {
                case "VOLT": return true;
                case "CURR": return false;
                default: throw new FormatException("expected VOLT or CURR");
            }
        }
    }
}
