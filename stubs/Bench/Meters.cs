// Stand-in bench: the GPIB meters (3458A or 2000, 6517B, 2450) reached through the VISA replacement.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Bench
{
    /// <summary>
    /// The GPIB bus as a TCP server on loopback: one line per request, "&lt;address&gt; OPEN|W &lt;message&gt;|R", answered
    /// by one line "OK", "D &lt;text&gt;", "NODATA" or "NODEV" (see stubs/VisaNS). A message may hold several commands
    /// split by ';'; the answers of its queries wait, joined by ';', for the next read (a new message drops them).
    /// </summary>
    public sealed class Meters : LineServer
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private readonly Wiring _wiring;
        private readonly Dictionary<int, Func<string, string>> _meters = new Dictionary<int, Func<string, string>>();
        private readonly Dictionary<int, string> _output = new Dictionary<int, string>();

        // 2450 상태
        private string _smuFunc = "VOLT";
        private double _smuLevel;
        private bool _smuOn;

        public Meters(Wiring wiring, int port, int dmmAddress, int ammeterAddress, int smuAddress) : base(port)
        {
            _wiring = wiring;
            _meters[dmmAddress] = Voltmeter;
            _meters[ammeterAddress] = Ammeter6517B;
            _meters[smuAddress] = Smu2450;
        }

        protected override string Answer(string line)
        {
            lock (_wiring.Sync) return AnswerLocked(line);
        }

        private string AnswerLocked(string line)
        {
            string[] p = line.Split(new[] { ' ' }, 3);
            if (!int.TryParse(p[0], out int address) || !_meters.TryGetValue(address, out var meter)) return "NODEV";
            switch (p.Length > 1 ? p[1] : "")
            {
                case "W":
                    string answer = null;
                    foreach (string cmd in (p.Length > 2 ? p[2] : "").Split(';'))
                    {
                        string reply = cmd.Trim().Length > 0 ? meter(cmd.Trim()) : null;
                        if (reply != null) answer = answer == null ? reply : answer + ";" + reply;
                    }
                    _output[address] = answer;
                    return "OK";
                case "R":
                    _output.TryGetValue(address, out string text);
                    _output[address] = null;
                    return text == null ? "NODATA" : "D " + text;
                default:
                    return "OK";
            }
        }

        private static string Reading(double value) => value.ToString("E9", Inv);

        // 3458A 또는 2000: ID?/*IDN? 와 TARM SGL/:READ?(한 번 측정)만 응답, 나머지(RESET, CSB, FUNC, *CLS, :SENS:...)는 받기만 한다.
        private string Voltmeter(string cmd)
        {
            switch (cmd.ToUpperInvariant())
            {
                case "ID?": return "HP3458A";
                case "*IDN?": return "KEITHLEY INSTRUMENTS INC.,MODEL 2000,0000000,A00/A01";
                case "TARM SGL":
                case ":READ?": return Reading(Wiring.MeterReading(_wiring.Output));
                default: return null;
            }
        }

        // 6517B: *IDN? 와 READ?(FORM:ELEM READ 형식의 숫자 하나)만 응답.
        private string Ammeter6517B(string cmd)
        {
            switch (cmd.ToUpperInvariant())
            {
                case "*IDN?": return "KEITHLEY INSTRUMENTS INC.,MODEL 6517B,0000000,A00/700x";
                case "READ?":
                case ":READ?": return Reading(Wiring.MeterReading(_wiring.Output));
                default: return null;
            }
        }

        // 2450: *RST, :SOUR:FUNC, :SOUR:<f> level, :OUTP ON|OFF 로 소스 상태를 바꾸고 :MEAS:<f>? 로 되읽는다.
        private string Smu2450(string cmd)
        {
            string[] p = cmd.ToUpperInvariant().Split(new[] { ' ' }, 2);
            string arg = p.Length > 1 ? p[1].Trim() : "";
            switch (p[0])
            {
                case "*IDN?":
                    return "KEITHLEY INSTRUMENTS,MODEL 2450,0000000,1.0.0";
                case "*RST":
                    _smuFunc = "VOLT";
                    _smuLevel = 0;
                    _smuOn = false;
                    break;
                case ":SOUR:FUNC":
                    _smuFunc = arg;
                    break;
                case ":OUTP":
                    _smuOn = arg == "ON" || arg == "1";
                    break;
                case ":MEAS:VOLT?":
                case ":MEAS:CURR?":
                    // 소스 중인 양은 그 레벨을, 다른 양은 0을 읽는다.
                    return Reading(Wiring.MeterReading(_smuOn && p[0] == ":MEAS:" + _smuFunc + "?" ? _smuLevel : 0));
                default:
                    if (p[0] == ":SOUR:" + _smuFunc && double.TryParse(arg, NumberStyles.Float, Inv, out double level))
                        _smuLevel = level;
                    break;
            }
            _wiring.SmuLevel = _smuOn ? _smuLevel : 0;
            return null;
        }
    }
}
