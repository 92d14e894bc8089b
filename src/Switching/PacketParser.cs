using System;
using System.Collections.Generic;

namespace SMU_Auto_Cailbration.Switching
{
    /// <summary>수신 프레임 한 개. 단독으로 온 InnerPacket 도 프레임 하나로 담습니다.</summary>
    public sealed class ParsedFrame
    {
        public byte Addr2, Ch2, Bypass;
        public bool Crc2Ok;
        public byte[] Raw;
        public List<ParsedPacket> Packets = new List<ParsedPacket>();
    }

    /// <summary>InnerPacket 한 개 (배치는 Protocol 참고).</summary>
    public sealed class ParsedPacket
    {
        public byte Addr, Ch, Err;
        public ushort Cmd;
        public byte[] Data;
        public bool CrcOk;
        public byte[] Raw;

        /// <summary>응답 ERR 가 Ok(0x00) 가 아님</summary>
        public bool IsError => Err != (byte)ErrCode.Ok;
    }

    /// <summary>바이트 배열에서 마커를 찾고 InnerPacket 을 잘라냅니다.</summary>
    public static class PacketParser
    {
        public static int IndexOfPattern(byte[] buf, int start, int count, byte[] pattern)
        {
            for (int i = start; i + pattern.Length <= start + count; i++)
            {
                int k = 0;
                while (k < pattern.Length && buf[i + k] == pattern[k]) k++;
                if (k == pattern.Length) return i;
            }
            return -1;
        }

        public static int IndexOf(byte[] buf, int start, int count, byte value)
            => Array.IndexOf(buf, value, start, count);

        /// <summary>InnerPacket 영역의 패킷을 모두 꺼냅니다. 끝이 잘린 패킷은 버립니다.</summary>
        public static List<ParsedPacket> ParseStream(byte[] buf, int offset, int count)
        {
            var list = new List<ParsedPacket>();
            while (count > 0)
            {
                var p = ParseInner(buf, offset, count, out int consumed);
                if (consumed == 0) break;
                if (p != null) list.Add(p);
                offset += consumed;
                count -= consumed;
            }
            return list;
        }

        /// <summary>
        /// offset 의 InnerPacket 하나를 해석합니다.
        /// null + consumed 0 = 바이트가 더 필요, null + consumed 1 = 0x02 로 시작하지 않거나 끝 0x03 이 없음(1바이트 버림).
        /// CHK 가 틀려도 패킷은 돌려주고 CrcOk 로 알립니다.
        /// </summary>
        public static ParsedPacket ParseInner(byte[] buf, int offset, int count, out int consumed)
        {
            consumed = 0;
            if (count > 0 && buf[offset] != 0x02) { consumed = 1; return null; }
            if (count < 7) return null;
            int len = buf[offset + 6];
            if (count < 9 + len) return null;
            if (buf[offset + 8 + len] != 0x03) { consumed = 1; return null; }

            var data = new byte[len];
            Array.Copy(buf, offset + 7, data, 0, len);
            var raw = new byte[9 + len];
            Array.Copy(buf, offset, raw, 0, raw.Length);
            consumed = raw.Length;
            return new ParsedPacket
            {
                Addr = buf[offset + 1], Ch = buf[offset + 2],
                Cmd = (ushort)((buf[offset + 3] << 8) | buf[offset + 4]),
                Err = buf[offset + 5],
                Data = data,
                CrcOk = buf[offset + 7 + len] == Protocol.CalcFrameCrc2(buf, offset + 1, 6 + len),
                Raw = raw,
            };
        }
    }
}
