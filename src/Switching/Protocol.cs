using System;
using System.Collections.Generic;

namespace SMU_Auto_Cailbration.Switching
{
    /// <summary>
    /// CMD 분류
    /// </summary>
    public enum CmdClass : byte
    {
        Common      = 0x00, // 공통
        MultiChannel= 0x0B, // 다채널
        SwitchingUnit=0x6F, // 스위칭 유닛
        Production  = 0x80, // 생산용
        CalValue    = 0xF0, // 교정값
    }

    public enum CommonCmd : ushort
    {
        Ping           = 0x0000,
        BoardReset     = 0x0001,
        BoardInfo      = 0x0002,
        StatusRegister = 0x0010,
        Save           = 0x0014,
    }

    /// <summary>
    /// 응답의 ERR 값
    /// </summary>
    public enum ErrCode : byte
    {
        /// <summary>
        /// Ok shares 0x00 with QueryCode.Read, and OperationErr shares 0x01 with QueryCode.Write,
        /// so names for these bytes depend on direction.
        /// </summary>
        Ok                     = 0x00, // 정상 동작
        OperationErr           = 0x01,
        InitErr                = 0x02,
        FrameErr               = 0x03,
        CommandErr             = 0x04,
        Busy                   = 0x05,
        SettingErr             = 0x06,
        SdErr                  = 0x07,
        AddressErr             = 0xF0,
        Undefined              = 0xFF,
    }

    public enum QueryCode : byte
    {
        Read  = 0x00,
        Write = 0x01,
    }

    /// <summary>
    /// Every value starts with the SwitchingUnit class byte 0x6F in its high byte.
    /// </summary>
    public enum SwitchCmd : ushort
    {
        Alarm         = 0x6F01,
        ViMode        = 0x6F03,
        CurrentRange  = 0x6F04,
        ViChannel     = 0x6F05,
        ViChannelOff  = 0x6F06,
        PdDirection   = 0x6F07,
        PdChannel     = 0x6F08,
        PdChannelOff  = 0x6F09,
        ViChannelAll  = 0x6F10,
    }

    /// <summary>
    /// Data GroupIndex = Function
    /// </summary>
    public enum SwitchFunc : byte
    {
        // --- FH당 ---
        FH_CV = 1,
        CC_H = 2,
        CC_L = 3,
        DMM_3458_COM = 4,    // FL_V + FL_I
        FL_V_COM = 5,        // FL_I

        // --- FL당 ---
        FL_I_L_COM = 9,
        DMM_6517_COM = 10,   // FL_I_L + FL_I_H
        FL_I_H_COM = 11,

        // --- AUX당 ---
        AUX_P = 12,
        AUX_N = 13, 
        FL_V = 14,
        FL_I = 15,
        DMM_2450_COM = 16,


        // --- FH (CC Range) ---
        FH_CC_R1 = 17,
        FH_CC_R2 = 18,
        FH_CC_R3 = 19,
        FH_CC_R4 = 20,
        FH_CC_R5 = 21,
        FH_CC_R6 = 22,
        FH_CC_R7 = 23,
        FH_CC_R8 = 24,
        /// <summary>
        /// Range numbers are not in value order here: R15 takes 25 between R8 and R9.
        /// </summary>
        FH_CC_R9 = 26,
        FH_CC_R10 = 27,
        FH_CC_R11 = 28,
        FH_CC_R12 = 29,
        FH_CC_R13 = 30,
        FH_CC_R14 = 31,
        FH_CC_R15 = 25,

        // --- FH (Shunt Curr. Range) ---
        FH_SH_R1 = 33,
        FH_SH_R2 = 34,
        FH_SH_R3 = 35,
        FH_SH_R4 = 36,
        FH_SH_R5 = 37,
        FH_SH_R6 = 38,
        FH_SH_R7 = 39,
        /// <summary>
        /// R14 and R15 take 40 and 41, so R8 to R13 start at 42.
        /// </summary>
        FH_SH_R8 = 42,
        FH_SH_R9 = 43,
        FH_SH_R10 = 44,
        FH_SH_R11 = 45,
        FH_SH_R12 = 46,
        FH_SH_R13 = 47,
        FH_SH_R14 = 40,
        FH_SH_R15 = 41,

        // --- FH (Shunt LOW Curr. Range) ---
        FH_SL_R1 = 49,
        FH_SL_R2 = 50,
        FH_SL_R3 = 51,
        FH_SL_R4 = 52,
        FH_SL_R5 = 53,
        FH_SL_R6 = 54,
        /// <summary>
        /// R13 to R15 take 55 to 57, so R7 onwards start at 58.
        /// </summary>
        FH_SL_R7 = 58,
        FH_SL_R8 = 59,
        FH_SL_R9 = 60,
        FH_SL_R10 = 61,
        FH_SL_R11 = 62,
        FH_SL_R12 = 63,
        FH_SL_R13 = 55,
        FH_SL_R14 = 56,
        FH_SL_R15 = 57,


        // ========== [LED 채널] ==========
        CV_LED      = 97,   // ON/OFF (bit5)
        CC_LED      = 98,    // ON/OFF (bit5)
        W2_LED      = 99,    // 2Wire [ON/OFF] (bit5)
        W4_LED      = 106,    // 4Wire [ON/OFF] (bit5)
        AUX_LED     = 107,    // Aux Volt. [ON/OFF] (bit5)
        DMM_3458_LED= 108,    // DMM_3458 [ON/OFF] (bit5)
        DMM_6517_LED= 109,    // DMM_6517 [ON/OFF] (bit5)
        DMM_2450_LED= 110,     // DMM_2450 [ON/OFF] (bit5)

        R1_LED      = 111,  // (bit5)
        /// <summary>
        /// R2 to R7 sit at 100 to 105 between W2_LED and W4_LED, and R11 to R15 jump to 122 to 126.
        /// </summary>
        R2_LED      = 100,
        R3_LED      = 101,
        R4_LED      = 102,
        R5_LED      = 103,
        R6_LED      = 104,
        R7_LED      = 105,
        R8_LED      = 112,
        R9_LED      = 113,
        R10_LED     = 114,
        R11_LED     = 122,
        R12_LED     = 123,
        R13_LED     = 124,
        R14_LED     = 125,
        R15_LED     = 126,
    }

    /// <summary>
    /// DATA 중 Current, Voltage를 설정하는 값
    /// </summary>
    public enum ViMode : byte
    {
        Current = 0x00, // 전류 설정
        Voltage = 0x01, // 전압 설정
    }

    public enum PdDirection : byte
    {
        Internal = 0x00,
        External = 0x01,
    }

    /// <summary>
    /// 생산용 CMD 는 패킷 조립 코드( Cmd.cs )는 없고, CMD 번호만 정의해 둡니다.
    /// </summary>
    public enum ProductionCmd : ushort
    {
        /// <summary>
        /// Each production command is the common command with the high bit 0x80 set, for example
        /// 0x0002 to 0x8002.
        /// </summary>
        BoardInfo      = 0x8002,
        StatusRegister = 0x8010,
        Save           = 0x8014,
        SaveInit       = 0x8015,
    }

    /// <summary>
    /// 패킷/프레임 조립 규칙 (요청과 응답이 같은 규칙을 씁니다).
    ///
    /// InnerPacket : 0x02 | ADDR | CH | CMD_H | CMD_L | ERR | LEN | DATA[LEN] | CHK | 0x03
    ///               LEN = DATA 바이트 수(0~255), CHK = ADDR~DATA 바이트의 XOR
    /// Wrapper 프레임 : STX2[4] | Addr2 | Ch2 | Bypass | LEN_H | LEN_L | InnerPacket 영역 | CRC2 | ETX2[2]
    ///               LEN = InnerPacket 영역 바이트 수, CRC2 = InnerPacket 영역 바이트의 XOR
    /// </summary>
    public static class Protocol
    {
        public const byte DefaultAddr = 0x00;
        public const byte DefaultCh = 0x00;

        public static readonly byte[] STX2 = { 0xAA, 0x55, 0x5A, 0xA5 };
        public static readonly byte[] ETX2 = { 0xA5, 0x5A };

        /// <summary>0x6F10 비트맵 길이: 스위치 1~128 (R15_LED = 126 까지)</summary>
        private const int BitmapLen = 16;

        public static byte[] BuildPacket(byte addr, byte ch, ushort cmd, byte[] data = null, byte err = 0)
        {
            data = data ?? Cmd.EmptyData;
            var p = new byte[9 + data.Length];
            p[0] = 0x02;
            p[1] = addr;
            p[2] = ch;
            p[3] = (byte)(cmd >> 8);
            p[4] = (byte)cmd;
            p[5] = err;
            p[6] = (byte)data.Length;
            Array.Copy(data, 0, p, 7, data.Length);
            p[7 + data.Length] = CalcFrameCrc2(p, 1, 6 + data.Length);
            p[8 + data.Length] = 0x03;
            return p;
        }

        public static byte[] BuildFrame(byte addr2, byte ch2, IList<byte[]> innerPackets, byte bypass)
        {
            var inner = new List<byte>();
            foreach (var p in innerPackets) inner.AddRange(p);
            var f = new List<byte>(STX2) { addr2, ch2, bypass, (byte)(inner.Count >> 8), (byte)inner.Count };
            f.AddRange(inner);
            f.Add(CalcFrameCrc2(inner.ToArray(), 0, inner.Count));
            f.AddRange(ETX2);
            return f.ToArray();
        }

        /// <summary>8비트 XOR 검사값 (InnerPacket 의 CHK 도 같은 계산)</summary>
        public static byte CalcFrameCrc2(byte[] buf, int offset, int count)
        {
            byte x = 0;
            for (int i = 0; i < count; i++) x ^= buf[offset + i];
            return x;
        }

        /// <summary>스위치 번호(= SwitchFunc 값) n 을 비트 n-1 로, 바이트 안에서는 LSB 부터.</summary>
        public static byte[] ChannelBitmap(IList<SwitchFunc> funcs)
        {
            var map = new byte[BitmapLen];
            foreach (var f in funcs)
            {
                int bit = (int)f - 1;
                map[bit >> 3] |= (byte)(1 << (bit & 7));
            }
            return map;
        }

        /// <summary>스위치 번호의 SwitchFunc 이름, 없으면 null</summary>
        public static string NameByOrdinal(int ordinal)
            => ordinal > 0 && ordinal < 256 && Enum.IsDefined(typeof(SwitchFunc), (byte)ordinal)
                ? ((SwitchFunc)ordinal).ToString() : null;

        public static string ToHex(byte[] data)
            => data == null ? "" : BitConverter.ToString(data).Replace('-', ' ');
    }
}
