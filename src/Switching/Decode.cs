using System;
using System.Collections.Generic;
using System.Text;

namespace SMU_Auto_Cailbration.Switching
{
    public sealed class BoardInfo
    {
        public string Model;          // 15 Byte
        public string Serial;         // 10 Byte
        public int Year, Month, Day;  // 25~27 Byte
        public double Firmware;       // 28 Byte = 정수 Byte, 29 Byte = 소수 Byte
        public double Fpga;           // 30 Byte = 정수 Byte, 31 Byte = 소수 Byte
        public string ProtocolVer;    // 32 Byte = 정수 Byte, 33 Byte = 소수 Byte, 34 Byte = 알파벳 Byte
        public int DacCh;             // 35 Byte
        public int AdcCh;             // 36 Byte
        public int AuxAdcCh;          // 37 Byte (값이 없으면 0)
    }

    /// <summary>Data 영역을 사람이 읽을 수 있는 값으로 해석합니다.</summary>
    public static class Decode
    {
        /// <summary>
        /// 보드 정보 응답(CMD 0x0002 / 0x8002) Data 를 분해합니다.
        /// </summary>
        public static BoardInfo BoardInfo(byte[] data)
        {
            // Only 37 bytes are required; byte 37 (AUX ADC count) is optional and reads as 0 when
            // absent.
            if (data == null || data.Length < 37) return null;

            return new BoardInfo
            {
                Model   = AsciiTrim(data, 0, 15),
                Serial  = AsciiTrim(data, 15, 10),
                Year    = data[25] + 2000,
                Month   = data[26],
                Day     = data[27],
                Firmware = data[28] + data[29] / 100.0,
                Fpga     = data[30] + data[31] / 100.0,
                ProtocolVer = $"{data[32]}.{data[33]:00}{(data[34] != 0 ? ((char)data[34]).ToString() : "")}",
                DacCh    = data[35],
                AdcCh    = data[36],
                AuxAdcCh = data.Length > 37 ? data[37] : 0,
            };
        }

        /// <summary>
        /// 상태 레지스터(0x0010 / 0x8010) Data 를 분해합니다.
        /// </summary>
        public static Dictionary<string, bool> StatusRegister(byte[] data)
        {
            var r = new Dictionary<string, bool>();
            if (data == null || data.Length < 2) return r;

            // Status flags are taken from the second byte; byte 0 is not examined, and bits 5 and
            // 6 are not reported.
            byte s = data[1]; // 1 Byte = DATA
            r["initial_fail"]    = (s & 0x01) != 0;
            r["sd_initial_fail"] = (s & 0x02) != 0;
            r["sd_rw_fail"]      = (s & 0x04) != 0;
            r["sd_free_too_small"] = (s & 0x08) != 0;
            r["sd_file_4gb"]     = (s & 0x10) != 0;
            r["safe_alarm"]      = (s & 0x80) != 0;
            return r;
        }

        /// <summary>
        /// 일괄 변경(0x6F10) Data 의 비트맵을 스위치 명칭 목록으로 풀어 옵니다.
        ///
        /// 비트 번호 + 1 이 스위치 번호(1~)입니다.
        /// </summary>
        public static string ChannelBitmap(byte[] data)
        {
            if (data == null || data.Length == 0) return "(none)";

            var names = new List<string>();
            int bitCount = data.Length * 8;
            for (int bit = 0; bit < bitCount; bit++)
            {
                // Bits are LSB-first within each byte: bit 0 of byte 0 is switch 1, bit 0 of byte
                // 1 is switch 9.
                if ((data[bit >> 3] & (1 << (bit & 7))) == 0) continue;

                int ordinal = bit + 1; // 스위치 번호 1~
                names.Add(Protocol.NameByOrdinal(ordinal) ?? $"Ch{ordinal}");
            }
            // An all-zero bitmap of nonzero length prints ALL_OFF, distinct from "(none)" for
            // empty data.
            return names.Count > 0 ? string.Join(", ", names) : "ALL_OFF";
        }

        /// <summary>알람 응답(0x6F01) Data: idx2 비트0 = 긴급 정지(Emergency)</summary>
        public static string Alarm(byte[] data)
        {
            if (data == null || data.Length < 4) return "raw=" + Protocol.ToHex(data);
            bool emergency = (data[2] & 0x01) != 0;
            // The raw value combines bytes 2 and 3 big-endian; bytes 0 and 1 are not shown.
            int raw = (data[2] << 8) | data[3];
            return $"emergency={emergency} raw=0x{raw:X4}";
        }

        private static string AsciiTrim(byte[] data, int off, int len)
        {
            int end = off;
            int max = Math.Min(off + len, data.Length);
            while (end < max && data[end] != 0) end++;
            return Encoding.ASCII.GetString(data, off, end - off).Trim();
        }
    }
}
