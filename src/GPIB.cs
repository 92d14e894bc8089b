/*
 * Manages up to three VISA message-based GPIB sessions, one each for the voltage meter, the
 * current meter and an auxiliary instrument, and uses them to connect, probe, send, query and
 * disconnect. Device type strings in AppSettings select which connect routine runs for each role.
 * Each routine disposes any earlier session for that role, opens board 0 at the given address,
 * sends setup commands, reads an identification reply and raises that role's status event. The
 * Write and Query methods run each blocking call on a worker thread against the same session
 * fields, log through Logger, and skip or return null when the session is absent or the I/O
 * throws. The Disconnect methods return the current and aux instruments to a free-running state
 * before disposing.
 */
using NationalInstruments.VisaNS;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace SMU_Auto_Cailbration
{
    internal class GPIB
    {
        // 장치 세션 정의
        private MessageBasedSession gpibSession;
        /// <summary>
        /// Used only by the current-meter connect, disconnect, write and query methods. A null
        /// value means no open current session.
        /// </summary>
        private MessageBasedSession gpibSessionCurrent;
        /// <summary>
        /// Aux session. It is opened only when an address is given and the aux type matches.
        /// </summary>
        private MessageBasedSession gpibSessionAux;
        /// <summary>
        /// The Device, DeviceCurrnet and DeviceAux strings are read at each connect call, and
        /// DeviceCurrnet is read again at disconnect.
        /// </summary>
        private AppSettings setting;

        // 이벤트 정의
        public event Action<bool, string> GpibStatusChanged;
        /// <summary>
        /// Each event carries a connected flag and a message. The connect path raises them from a
        /// thread-pool thread inside Task.Run, while the Disconnect methods raise them on the
        /// caller's thread, so subscribers that touch controls must marshal to the UI thread.
        /// </summary>
        public event Action<bool, string> GpibStatusCurrentChanged;
        public event Action<bool, string> GpibStatusAuxChanged;

        public SettingForm gpibSettingForm = new SettingForm(null);

        // GPIB 장치 접속을 확인 하기 위한 접속 Timeout
        private const int ConnectProbeTimeoutMs = 1200;

        public GPIB(AppSettings settings)
        {
            setting = settings;
        }

        // ===================================
        // 접속 함수 (Full 버전)
        // ===================================
        public async void ConnectGpib(string voltageAddress, string currentAddress, string auxAddress = null)
        {
            // Because the method returns void, callers cannot await it and learn the outcome only
            // through the status events. The three roles are tried one after another, so a slow
            // voltage probe delays the current and aux attempts.
            string deviceType = setting.Device;
            string deviceCurrentType = setting.DeviceCurrnet;
            string deviceAuxType = setting.DeviceAux;

            await Task.Run(async () =>
            {
                // Only exact matches of the settings strings start a connect. Any other type
                // leaves that role untouched and raises no event.
                if (deviceType == "keysight 3458A") await TryConnect3458A(voltageAddress);
                else if (deviceType == "keithley 2000") await TryConnect2000(voltageAddress);

                if (deviceCurrentType == "keithley 6487") await TryConnect6487(currentAddress);
                else if (deviceCurrentType == "keithley 6517B") await TryConnect6517B(currentAddress);

                if (!string.IsNullOrEmpty(auxAddress) && deviceAuxType == "keithley 2450")
                    await TryConnect2450(auxAddress);
            });
        }

        // ===================================
        // 개별 접속 함수
        // ===================================
        public async void ConnectVoltage(string voltageAddress)
        {
            // Same dispatch as the full connect, limited to the voltage role.
            string deviceType = setting.Device;
            await Task.Run(async () =>
            {
                if (deviceType == "keysight 3458A") await TryConnect3458A(voltageAddress);
                else if (deviceType == "keithley 2000") await TryConnect2000(voltageAddress);
            });
        }

        public async void ConnectCurrent(string currentAddress)
        {
            // Same dispatch as the full connect, limited to the current role.
            string deviceCurrentType = setting.DeviceCurrnet;
            await Task.Run(async () =>
            {
                if (deviceCurrentType == "keithley 6487") await TryConnect6487(currentAddress);
                else if (deviceCurrentType == "keithley 6517B") await TryConnect6517B(currentAddress);
            });
        }

        public async void ConnectAux(string auxAddress)
        {
            // The aux connect is skipped when the address is null or empty.
            string deviceAuxType = setting.DeviceAux;
            await Task.Run(async () =>
            {
                if (!string.IsNullOrEmpty(auxAddress) && deviceAuxType == "keithley 2450")
                    await TryConnect2450(auxAddress);
            });
        }

        // ===================================
        // 개별 세션 연결 로직

        private async Task TryConnect3458A(string address)
        {
            try
            {
                // Targets GPIB board 0. For example, address "22" gives "GPIB0::22::INSTR".
                string resourceName = $"GPIB0::{address}::INSTR";

                // A session already held there is disposed first, so a repeated connect does not
                // leave it open.
                gpibSession?.Dispose();
                gpibSession = new GpibSession(resourceName);
                {
                    // The short probe timeout makes the identification read fail fast when nothing
                    // answers at the address. After a reply arrives, the timeout is raised to 3000
                    // ms for normal traffic.
                    gpibSession.Timeout = ConnectProbeTimeoutMs;
                    gpibSession.TerminationCharacter = 10;  // '\n' 문자로 종료 인식
                    gpibSession.TerminationCharacterEnabled = true;

                    // 초기화 명령
                    gpibSession.Write("RESET; CSB\n");
                    // The 500 ms pause lets the reset finish before the identification query is
                    // sent.
                    await Task.Delay(500);

                    gpibSession.Write("ID?\n");
                    // The read completes when the newline terminator set above arrives. On timeout
                    // it throws, which lands in the catch and reports failure.
                    string response = gpibSession.ReadString();

                    gpibSession.Timeout = 3000;     // timeout 복원
                    GpibStatusChanged?.Invoke(true, "연결 성공 (응답): " + response.Trim());
                }
            }
            catch (Exception ex)
            {
                // The half-opened session is disposed and nulled. Later Write and Query calls then
                // see no session and skip it instead of using a dead one.
                if (gpibSession != null)
                {
                    gpibSession.Dispose();
                    gpibSession = null;
                }
                GpibStatusChanged?.Invoke(false, "연결 에러: " + ex.Message);
            }
        }

        private async Task TryConnect2000(string address)
        {
            try
            {
                string resourceName = $"GPIB0::{address}::INSTR";
                gpibSession?.Dispose();
                // Shares gpibSession with the other voltage routine, so whichever voltage type is
                // configured owns the single voltage session. Unlike that routine, no reset is
                // sent, only a pause before the identification query.
                gpibSession = new GpibSession(resourceName);
                {
                    gpibSession.Timeout = ConnectProbeTimeoutMs;
                    gpibSession.TerminationCharacter = 10;  // '\n' 문자로 종료 인식
                    gpibSession.TerminationCharacterEnabled = true;

                    await Task.Delay(500);

                    gpibSession.Write("*IDN?\n");
                    string response = gpibSession.ReadString();
                     
                    gpibSession.Timeout = 3000;     // timeout 복원
                    GpibStatusChanged?.Invoke(true, "연결 성공 (응답): " + response.Trim());
                }
            }
            catch (Exception ex)
            {
                if (gpibSession != null)
                {
                    gpibSession.Dispose();
                    gpibSession = null;
                }
                GpibStatusChanged?.Invoke(false, "연결 에러: " + ex.Message);
            }
        }

        private async Task TryConnect6487(string address)
        {
            try
            {
                Console.WriteLine("시작");
                string resourceName = $"GPIB0::{address}::INSTR";
                Console.WriteLine(resourceName);
                gpibSessionCurrent?.Dispose();
                gpibSessionCurrent = new GpibSession(resourceName);
                {
                    gpibSessionCurrent.Timeout = ConnectProbeTimeoutMs;
                    gpibSessionCurrent.TerminationCharacter = 10;
                    gpibSessionCurrent.TerminationCharacterEnabled = true;

                    gpibSessionCurrent.Write("*RST; *CLS\n");
                    await Task.Delay(500);
                    // Asks for readings only in returned data, so later current queries get a bare
                    // value.
                    gpibSessionCurrent.Write("FORM:ELEM READ\n");

                    gpibSessionCurrent.Write("*IDN?\n");
                    string response = gpibSessionCurrent.ReadString();

                    gpibSessionCurrent.Timeout = 3000;     // timeout 복원
                    GpibStatusCurrentChanged?.Invoke(true, "연결 성공 (응답): " + response.Trim());
                    Console.WriteLine(response);
                }
            }
            catch (Exception ex)
            {
                if (gpibSessionCurrent != null)
                {
                    gpibSessionCurrent.Dispose();
                    gpibSessionCurrent = null;
                }
                GpibStatusCurrentChanged?.Invoke(false, "연결 에러: " + ex.Message);
            }
        }

        private async Task TryConnect6517B(string address)
        {
            try
            {
                string resourceName = $"GPIB0::{address}::INSTR";
                gpibSessionCurrent?.Dispose();
                gpibSessionCurrent = new GpibSession(resourceName);
                {
                    gpibSessionCurrent.Timeout = ConnectProbeTimeoutMs;
                    gpibSessionCurrent.TerminationCharacter = 10;
                    gpibSessionCurrent.TerminationCharacterEnabled = true;

                    // After reset and clear, this routine also selects the current function and
                    // turns zero check off. It then waits another 500 ms before the identification
                    // query.
                    gpibSessionCurrent.Write("*RST\n");
                    gpibSessionCurrent.Write("*CLS\n");
                    await Task.Delay(500);

                    gpibSessionCurrent.Write("FORM:ELEM READ\n");
                    gpibSessionCurrent.Write("SENS:FUNC \'CURR\'\n");
                    gpibSessionCurrent.Write("SYST:ZCH OFF\n");
                    await Task.Delay(500);

                    gpibSessionCurrent.Write("*IDN?\n");
                    string response = gpibSessionCurrent.ReadString();

                    // 6517B는 측정 시간이 길어 연결 직후부터 여유 있는 Timeout 사용.
                    gpibSessionCurrent.Timeout = 15000;
                    GpibStatusCurrentChanged?.Invoke(true, "연결 성공 (응답): " + response.Trim());
                    Console.WriteLine(response);
                }
            }
            catch (Exception ex)
            {
                if (gpibSessionCurrent != null)
                {
                    gpibSessionCurrent.Dispose();
                    gpibSessionCurrent = null;
                }
                GpibStatusCurrentChanged?.Invoke(false, "연결 에러: " + ex.Message);
            }
        }

        private async Task TryConnect2450(string address)
        {
            try
            {
                string resourceName = $"GPIB0::{address}::INSTR";
                gpibSessionAux?.Dispose();
                gpibSessionAux = new GpibSession(resourceName);
                {
                    gpibSessionAux.Timeout = ConnectProbeTimeoutMs;
                    gpibSessionAux.TerminationCharacter = 10;
                    gpibSessionAux.TerminationCharacterEnabled = true;

                    // Reset and clear are followed by the pause, then the identification query.
                    // The timeout is then raised to 3000 ms as for the other roles.
                    gpibSessionAux.Write("*RST\n");
                    gpibSessionAux.Write("*CLS\n");
                    await Task.Delay(500);

                    gpibSessionAux.Write("*IDN?\n");
                    string response = gpibSessionAux.ReadString();

                    gpibSessionAux.Timeout = 3000;     // timeout 복원
                    GpibStatusAuxChanged?.Invoke(true, "연결 성공 (응답): " + response.Trim());
                    Console.WriteLine(response);
                }
            }
            catch (Exception ex)
            {
                if (gpibSessionAux != null)
                {
                    gpibSessionAux.Dispose();
                    gpibSessionAux = null;
                }
                GpibStatusAuxChanged?.Invoke(false, "연결 에러: " + ex.Message);
            }
        }

        // 전체 해제는 각각의 해제 함수를 호출
        public void DisconnectGpib()
        {
            // Closes voltage, then current, then aux. Each call does nothing when its session is
            // null, so repeated calls act only on sessions still open.
            DisconnectVoltage();
            DisconnectCurrent();
            DisconnectAux();
        }

        // ===================================
        // 연결 해제 개별 함수
        // ===================================
        public void DisconnectVoltage()
        {
            if (gpibSession != null)
            {
                gpibSession.Dispose();
                gpibSession = null;
                GpibStatusChanged?.Invoke(false, "GPIB Disconnected");
            }
        }

        public void DisconnectCurrent()
        {
            // The Disconnected event fires only when a session actually existed.
            if (gpibSessionCurrent != null)
            {
                // 6517B가 트리거 대기 상태로 남지 않도록 해제 전 연속 측정을 복구
                if (setting != null && setting.DeviceCurrnet == "keithley 6517B")
                {
                    try
                    {
                        gpibSessionCurrent.Write(":INIT:CONT ON\n");
                    }
                    catch (Exception ex) { Logger.Line("dmm-i", "해제 전 연속모드 복귀 실패(무시): " + ex.Message); }
                }

                gpibSessionCurrent.Dispose();
                gpibSessionCurrent = null;
                GpibStatusCurrentChanged?.Invoke(false, "GPIB Disconnected");
            }
        }

        public void DisconnectAux()
        {
            if (gpibSessionAux != null)
            {
                // 해제 시점에 출력 OFF, 레인지 Auto, 연속 trigger model을 복귀시킨다.
                try
                {
                    // The restore commands run in order. The first one that throws skips the rest,
                    // but the session is still disposed and the event still raised.
                    gpibSessionAux.Write(":OUTP OFF\n");
                    gpibSessionAux.Write(":SOUR:VOLT:RANG:AUTO ON\n");
                    gpibSessionAux.Write(":SOUR:CURR:RANG:AUTO ON\n");
                    gpibSessionAux.Write(":TRIG:CONT REST\n");
                }
                catch (Exception ex) { Logger.Line("aux", "해제 전 출력OFF·레인지Auto·연속모드 복귀 실패(무시): " + ex.Message); }
                gpibSessionAux.Dispose();
                gpibSessionAux = null;
                GpibStatusAuxChanged?.Invoke(false, "GPIB Disconnected");
            }
        }

        // ===================
        // GPIB 입출력 Thread
        // ===================
        public async Task WriteGpibAsync(string command)
        {
            // With no session, the command is only logged as skipped, and nothing is thrown to the
            // caller.
            if (gpibSession == null) { Logger.Line("dmm-v", "TX \"" + command + "\" — 미연결로 생략"); return; }
            await Task.Run(() => {
                var sw = Stopwatch.StartNew();
                // Elapsed time covers the write alone and is passed to Logger.Tx in milliseconds.
                // A failure is logged and swallowed, so the awaiting caller cannot tell it from
                // success.
                try { gpibSession.Write(command + "\n"); Logger.Tx("dmm-v", command, sw.Elapsed.TotalMilliseconds); }
                catch (Exception ex) { Logger.Line("dmm-v", "TX \"" + command + "\"  ->  <예외: " + ex.Message + ">"); }
            });
        }

        public async Task<string> QueryGpibAsync(string command)
        {
            // Returns null both when not connected and when the write or read throws, so callers
            // should treat null as no reading.
            if (gpibSession == null) { Logger.Line("dmm-v", "TX \"" + command + "\" — 미연결로 생략"); return null; }
            return await Task.Run(() => {
                var sw = Stopwatch.StartNew();
                try
                {
                    gpibSession.Write(command + "\n");
                    // Trim removes the terminating newline and any padding before the reply is
                    // logged and returned.
                    string response = gpibSession.ReadString().Trim();
                    Logger.Io("dmm-v", command, response, sw.Elapsed.TotalMilliseconds);
                    return response;
                }
                catch (Exception ex)
                {
                    // The F1 format logs elapsed time with one decimal place, for example "3001.4
                    // ms", so a timeout can be told apart from a quick failure.
                    Logger.Line("dmm-v", $"TX \"{command}\"  ->  RX <예외: {ex.Message}>  ({sw.Elapsed.TotalMilliseconds:F1} ms)");
                    System.Diagnostics.Debug.WriteLine("GPIB Error: " + ex.Message);
                    return null; // 에러 발생 시 null 반환
                }
            });
        }

        public async Task WriteGpibCurrentAsync(string command)
        {
            // Mirrors WriteGpibAsync on the current session and logs under "dmm-i".
            if (gpibSessionCurrent == null) { Logger.Line("dmm-i", "TX \"" + command + "\" — 미연결로 생략"); return; }
            await Task.Run(() => {
                var sw = Stopwatch.StartNew();
                try { gpibSessionCurrent.Write(command + "\n"); Logger.Tx("dmm-i", command, sw.Elapsed.TotalMilliseconds); }
                catch (Exception ex) { Logger.Line("dmm-i", "TX \"" + command + "\"  ->  <예외: " + ex.Message + ">"); }
            });
        }

        public async Task<string> QueryGpibCurrentAsync(string command)
        {
            // Works like QueryGpibAsync on the current session. After the connect that sets 15000
            // ms, a silent instrument can hold this worker for that long before null is returned.
            if (gpibSessionCurrent == null) { Logger.Line("dmm-i", "TX \"" + command + "\" — 미연결로 생략"); return null; }
            return await Task.Run(() => {
                var sw = Stopwatch.StartNew();
                try
                {
                    gpibSessionCurrent.Write(command + "\n");
                    string response = gpibSessionCurrent.ReadString().Trim();
                    Logger.Io("dmm-i", command, response, sw.Elapsed.TotalMilliseconds);
                    return response;
                }
                catch (Exception ex)
                {
                    Logger.Line("dmm-i", $"TX \"{command}\"  ->  RX <예외: {ex.Message}>  ({sw.Elapsed.TotalMilliseconds:F1} ms)");
                    System.Diagnostics.Debug.WriteLine("GPIB Current Error: " + ex.Message);
                    return null;
                }
            });
        }

        public async Task WriteGpibAuxAsync(string command)
        {
            // Mirrors WriteGpibAsync on the aux session and logs under "aux".
            if (gpibSessionAux == null) { Logger.Line("aux", "TX \"" + command + "\" — 미연결로 생략"); return; }
            await Task.Run(() => {
                var sw = Stopwatch.StartNew();
                try { gpibSessionAux.Write(command + "\n"); Logger.Tx("aux", command, sw.Elapsed.TotalMilliseconds); }
                catch (Exception ex) { Logger.Line("aux", "TX \"" + command + "\"  ->  <예외: " + ex.Message + ">"); }
            });
        }

        public async Task<string> QueryGpibAuxAsync(string command)
        {
            // Works like QueryGpibAsync on the aux session. It returns null when not connected or
            // when the I/O throws.
            if (gpibSessionAux == null) { Logger.Line("aux", "TX \"" + command + "\" — 미연결로 생략"); return null; }
            return await Task.Run(() => {
                var sw = Stopwatch.StartNew();
                try
                {
                    gpibSessionAux.Write(command + "\n");
                    string response = gpibSessionAux.ReadString().Trim();
                    Logger.Io("aux", command, response, sw.Elapsed.TotalMilliseconds);
                    return response;
                }
                catch (Exception ex)
                {
                    Logger.Line("aux", $"TX \"{command}\"  ->  RX <예외: {ex.Message}>  ({sw.Elapsed.TotalMilliseconds:F1} ms)");
                    System.Diagnostics.Debug.WriteLine("GPIB Aux Error: " + ex.Message);
                    return null;
                }
            });
        }
    }
}
