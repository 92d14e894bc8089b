using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using KST2450_Communication;
using SMU_Auto_Cailbration.ParsingInformation;

namespace SMU_Auto_Cailbration
{
    /// <summary>
    /// MOTiV 명령. 모든 명령어 문자열은 여기에만 있다.
    /// 한 줄을 보내고 (state.LastCommand 에 이름을 남김) 다음 응답 줄을 기다린다.
    /// 응답은 Main.ParseData → SetResponseData 로만 들어온다 (UI 스레드, 막지 않음).
    /// 시간 초과는 TimeoutException, "ERR" 로 시작하는 응답은 InvalidOperationException.
    /// </summary>
    public class Command
    {
        // NPLC 100 측정 한 번도 들어오도록 넉넉히
        private const int ReplyTimeoutMs = 5000;
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private readonly TcpCommunication tcp;
        private readonly DeviceState state;
        private readonly AppSettings settings;
        private readonly object sync = new object();
        private TaskCompletionSource<string> pending;

        public Command(TcpCommunication tcp, DeviceState state, AppSettings settings)
        {
            this.tcp = tcp;
            this.state = state;
            this.settings = settings;
        }

        #region 레인지 인덱스
        // 전압: Main.VoltageRange 순서로 "1".."4". 모르는 이름은 "0".
        public static string VoltageRangeIndexOf(string name)
        {
            return (Array.IndexOf(Main.VoltageRange, name) + 1).ToString();
        }

        // 전류: 200pA → "1" … 1A → "B" (16진, Main.CurrentRange 의 역순). 모르는 이름은 "0".
        public static string CurrentRangeIndexOf(string name)
        {
            int i = Array.IndexOf(Main.CurrentRange, name);
            return i < 0 ? "0" : (Main.CurrentRange.Length - i).ToString("X");
        }

        public static string[] GetActiveVoltageRange()
        {
            return Main.VoltageRange;
        }

        public static string[] GetActiveCurrentRange()
        {
            return Main.CurrentRange;
        }
        #endregion

        #region 출력 / 모드
        // dac0 = state.TargetVoltage
        public Task SendTransmitDacOutputAmplAsync() => SendAsync("TRANSMIT_DATA_DAC_OUTPUT_AMPL", "dac0 " + state.TargetVoltage);

        public Task SendTransmitHighLimitAsync(string value) => SendAsync("TRANSMIT_DATA_HIGH_LIMIT", "dac3 " + value);

        public Task SendTransmitLowLimitAsync(string value) => SendAsync("TRANSMIT_DATA_LOW_LIMIT", "dac2 " + value);

        public Task SetCurrentLimitAsync(string value) => SendAsync("TRANSMIT_DATA_CURRENT_LIMIT", ":SOUR:VOLT:ILIM " + value);

        public Task SetVoltageLimitAsync(string value) => SendAsync("TRANSMIT_DATA_VOLTAGE_LIMIT", ":SOUR:CURR:VLIM " + value);

        public Task SendTransmitOutputOnAsync() => SendAsync("TRANSMIT_DATA_OUTPUT_ON", ":OUTP ON");

        public Task SendTransmitOutputOffAsync() => SendAsync("TRANSMIT_DATA_OUTPUT_OFF", ":OUTP OFF");

        // 출력 상태를 읽어 반대로 바꾼다
        public async Task SendTransmitOutputSwitchAsync()
        {
            string on = await SendAsync("REQUEST_DATA_OUTPUT_SWITCH_MODE", ":OUTP?");
            await SendAsync("TRANSMIT_DATA_OUTPUT_SWITCH_MODE", on == "1" ? ":OUTP OFF" : ":OUTP ON");
        }

        public Task SendTransmitCCCVAsync() => SendAsync("TRANSMIT_DATA_CCCV_MODE", ":SOUR:FUNC VOLT");

        public Task SendTransmitCCCCAsync() => SendAsync("TRANSMIT_DATA_CCCC_MODE", ":SOUR:FUNC CURR");

        public Task SendTransmit2ProbeAsync() => SendAsync("TRANSMIT_DATA_2PROBE_MODE", ":SENS:RSEN OFF");

        public Task SendTransmit4ProbeAsync() => SendAsync("TRANSMIT_DATA_4PROBE_MODE", ":SENS:RSEN ON");
        #endregion

        #region 레인지 / NPLC / PD
        public Task SendTransmitVoltageRangeAsync(string name, bool verify) => SendTransmitVoltageAutoRangeAsync(VoltageRangeIndexOf(name), verify);

        public Task SendTransmitVoltageAutoRangeAsync(string idx, bool verify) => SetAsync("TRANSMIT_DATA_VOLTAGE_RANGE", ":VOLT:RANG", idx, verify);

        public Task SendTransmitCurrentRangeAsync(string name, bool verify) => SendTransmitCurrentAutoRangeAsync(CurrentRangeIndexOf(name), verify);

        public Task SendTransmitCurrentAutoRangeAsync(string hexIdx, bool verify) => SetAsync("TRANSMIT_DATA_CURRENT_RANGE", ":CURR:RANG", hexIdx, verify);

        // channel: "VOLTage" / "CURRent" / "PD"
        public Task SetSmuNplcAsync(string channel, bool verify, double nplc) => SetAsync("TRANSMIT_DATA_NPLC", ":SENS:" + channel + ":NPLC", nplc.ToString(Inv), verify);

        public Task SetPdModeAsync(bool voltage) => SendAsync("TRANSMIT_DATA_PD_MODE", ":SENS:PD:FUNC " + (voltage ? "VOLT" : "CURR"));

        // range: PDRange_Voltage / PDRange_Current 의 1-based 인덱스
        public Task SetPdRangeAsync(int range) => SendAsync("TRANSMIT_DATA_PD_RANGE", ":SENS:PD:RANG " + range);
        #endregion

        #region 측정
        public Task<double> GetVoltageAsync() => MeasureAsync("REQUEST_DATA_ADC_INPUT_VOLTAGE", "VOLT");

        public Task<double> GetCurrentAsync() => MeasureAsync("REQUEST_DATA_ADC_INPUT_CURRENT", "CURR");

        public Task<double> GetPdAsync() => MeasureAsync("REQUEST_DATA_ADC_INPUT_PD", "PD");

        // settings.UseMeasCommands 면 ":MEAS:<f>?", 아니면 ":READ:<f>?"
        private async Task<double> MeasureAsync(string name, string function)
        {
            string reply = await SendAsync(name, (settings.UseMeasCommands ? ":MEAS:" : ":READ:") + function + "?");
            return double.Parse(reply, NumberStyles.Float, Inv);
        }
        #endregion

        #region 교정
        // cal* 계수 줄, save, caldate/fwserial/macaddr/usbid 쓰기 — 받은 그대로 보낸다
        public Task SendCalCommandAsync(string line) => SendAsync("TRANSMIT_DATA_CAL", line);

        public Task SendCalInitAsync() => SendAsync("TRANSMIT_DATA_CAL_INIT", "calinit");
        #endregion

        #region 송수신
        /// <summary>
        /// Main.ParseData 가 받은 한 줄. 기다리는 명령이 있으면 그 응답으로 넘기고, 없으면 버린다
        /// (예: tcp.SendAndReceiveAsync 로 직접 보낸 fwver 의 응답).
        /// </summary>
        public void SetResponseData(string line)
        {
            TaskCompletionSource<string> p;
            lock (sync)
            {
                p = pending;
                pending = null;
            }
            p?.TrySetResult(line.Trim());
        }

        // verify 면 다시 읽어 보낸 값과 다르면 예외
        private async Task SetAsync(string name, string header, string value, bool verify)
        {
            await SendAsync(name, header + " " + value);
            if (!verify) return;
            string back = await SendAsync(name, header + "?");
            if (!string.Equals(back, value, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"MOTiV {header} 확인 실패: 보냄 {value}, 읽음 {back}");
        }

        private async Task<string> SendAsync(string name, string line)
        {
            // 응답 뒤 이어지는 코드는 ParseData 가 끝난 뒤에 돈다 (RunContinuationsAsynchronously)
            var reply = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (sync) pending = reply;
            state.LastCommand = name;
            var sw = Stopwatch.StartNew();
            try
            {
                await tcp.SendAndReceiveAsync(line, ReplyTimeoutMs, false);
                if (await Task.WhenAny(reply.Task, Task.Delay(ReplyTimeoutMs)) != reply.Task)
                    throw new TimeoutException($"MOTiV 응답 없음: {line}");
            }
            finally
            {
                lock (sync)
                {
                    if (pending == reply) pending = null;
                }
            }
            string text = reply.Task.Result;
            Logger.Io("motiv", line, text, sw.Elapsed.TotalMilliseconds);
            if (text.StartsWith("ERR"))
                throw new InvalidOperationException($"MOTiV 오류: {line} → {text}");
            return text;
        }
        #endregion
    }
}
