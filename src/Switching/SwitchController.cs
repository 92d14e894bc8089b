using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SMU_Auto_Cailbration.Switching
{
    /// <summary>
    /// 스위치 보드 제어 래퍼.
    ///
    /// 이 클래스는 UI 와 무관하며, 변경(CMD)-응답(CMD)을 짝지어 보냅니다.
    /// </summary>
    public sealed class SwitchController
    {
        private readonly ConnectionSession _session;

        /// <summary>스위치 INNER 패킷의 송신처(ADDR/CH). 기본값 0x00</summary>
        public byte Addr = Protocol.DefaultAddr;
        public byte Ch = Protocol.DefaultCh;

        /// <summary>요청→응답 대기 시간(ms)</summary>
        public int TimeoutMs = 1000;

        /// <summary>일괄 변경(0x6F10) 후 상태 조회(0x6F10)로 채널 비트맵이
        /// 보냈던 것과 일치하는지 확인합니다.</summary>
        public bool VerifyAfterMove = true;

        public SwitchController(ConnectionSession session) { _session = session; }

        public bool IsConnected => _session != null && _session.IsConnected;

        public async Task AllOffAsync()
        {
            // The off command is sent with the Read query code in its ERR byte.
            await SendAsync(Cmd.ViChannelOff(QueryCode.Read, Addr, Ch));
        }

        public async Task EnableAsync(IEnumerable<SwitchFunc> funcs)
        {
            // Sent one at a time, each waiting for its reply; a timeout stops the rest from being
            // sent.
            foreach (var f in funcs)
                await SendAsync(Cmd.SetViChannel(f, Addr, Ch));
        }

        /// <summary>
        /// funcs(지정한 채널)를 비트맵으로 묶어 한 프레임에 실어 한 번에 켭니다
        /// (Cmd.SetViChannelAll).
        /// </summary>
        public async Task EnableAllAsync(IEnumerable<SwitchFunc> funcs)
        {
            var list = new List<SwitchFunc>(funcs);
            // The bitmap is built once and reused for the send and for verification, so both
            // compare the same bytes.
            var bitmap = Protocol.ChannelBitmap(list);
            Console.WriteLine("[Switch] 0x6F10 bitmap: " + Protocol.ToHex(bitmap) + "  <- " + string.Join(", ", list));
            await SendAsync(Cmd.SetViChannelAll(list, Addr, Ch));

            if (VerifyAfterMove)
                await VerifyChannelsAsync(bitmap);
        }

        /// <summary>
        /// 상태 조회(0x6F10 Read)로 스위치 보드의 실제 채널 비트맵을 읽어 expected 와
        /// 비교합니다.
        /// 조회 실패나 응답 형식이 예상과 다를 때는 불일치로 단정하지 않고 그 사실만 표시합니다.
        /// </summary>
        public async Task VerifyChannelsAsync(byte[] expected)
        {
            try
            {
                var resp = await _session.SendAndReceiveAsync(Cmd.GetViChannelAll(Addr, Ch), Addr, Ch, TimeoutMs);

                ParsedPacket pkt = null;
                // Only the first ViChannelAll packet in the reply frame is used.
                foreach (var p in resp.Packets)
                    if (p.Cmd == (ushort)SwitchCmd.ViChannelAll) { pkt = p; break; }

                if (pkt == null)
                {
                    Console.WriteLine("[Switch] 검증 생략 — 0x6F10 조회 응답 없음");
                    return;
                }
                if (pkt.IsError)
                {
                    Console.WriteLine($"[Switch] 검증 생략 — 조회 오류 err=0x{pkt.Err:X2}");
                    return;
                }

                var got = pkt.Data ?? new byte[0];
                // Lengths are compared first because DiffChannels indexes both arrays by the
                // expected length.
                if (got.Length != expected.Length)
                {
                    Console.WriteLine($"[Switch] ⚠ 검증 불가 — 조회 길이 {got.Length}B (기대 {expected.Length}B): {Protocol.ToHex(got)}");
                    return;
                }

                bool same = true;
                for (int i = 0; i < expected.Length; i++)
                    if (got[i] != expected[i]) { same = false; break; }

                if (same)
                    Console.WriteLine("[Switch] ✔ 채널 검증 일치");
                else
                    Console.WriteLine("[Switch] ⚠ 채널 불일치!\n         보냄: " + Protocol.ToHex(expected)
                                    + "\n         읽음: " + Protocol.ToHex(got)
                                    + "\n         차이: " + DiffChannels(expected, got));
            }
            catch (Exception ex)
            {
                Console.WriteLine("[Switch] 검증 생략 — 조회 실패: " + ex.Message);
            }
        }

        /// <summary>차이 난 스위치 번호만 "채널명" 으로 나열합니다(비트 번호 = 스위치 번호 - 1).</summary>
        private static string DiffChannels(byte[] expected, byte[] got)
        {
            var sb = new System.Text.StringBuilder();
            int bitCount = expected.Length * 8;
            for (int bit = 0; bit < bitCount; bit++)
            {
                bool exp = (expected[bit >> 3] & (1 << (bit & 7))) != 0;
                bool act = (got[bit >> 3] & (1 << (bit & 7))) != 0;
                if (exp == act) continue;

                int ordinal = bit + 1;
                string name = Protocol.NameByOrdinal(ordinal) ?? $"Ch{ordinal}";
                if (sb.Length > 0) sb.Append(", ");
                // Example: a switch expected on but read off appears as "-name"; one read on but
                // not sent appears as "+name".
                sb.Append(exp ? "-" + name : "+" + name);   // - = 켜지지 않음, + = 의도에 없이 켜짐
            }
            return sb.Length > 0 ? sb.ToString() : "(none)";
        }

        public Task SetViModeAsync(ViMode mode) => SendAsync(Cmd.SetViMode(mode, Addr, Ch));
        public Task SetCurrentRangeAsync(int range) => SendAsync(Cmd.SetCurrentRange(range, Addr, Ch));

        private async Task SendAsync(byte[] inner)
        {
            var resp = await _session.SendAndReceiveAsync(inner, Addr, Ch, TimeoutMs);
            // An error reply is logged and thrown, so the caller knows the switch state did not
            // change.
            foreach (var p in resp.Packets)
                if (p.IsError)
                {
                    Console.WriteLine($"[Switch] 응답 오류: cmd=0x{p.Cmd:X4} err=0x{p.Err:X2}");
                    throw new InvalidOperationException($"스위치 응답 오류: cmd=0x{p.Cmd:X4} err=0x{p.Err:X2}");
                }
        }
    }
}
