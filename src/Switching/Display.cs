/*
 * Turns parsed frames and packets into log text. FormatFrame writes one header line and then one
 * line per packet from FormatPacket, which adds the DescribeData body when there is one. Every
 * name lookup falls back to hex when the value has no enum member.
 */
using System;
using System.Text;

namespace SMU_Auto_Cailbration.Switching
{
    /// <summary>수신 원본을 추적해 Data 까지 해석해서 표시합니다.</summary>
    public static class Display
    {
        /// <summary>CMD 값의 이름(알려진 CMD) 또는 16진수 값.</summary>
        public static string CmdName(ushort cmd)
        {
            // The three enums have no values in common, so the order of these checks never changes
            // the result, but the same name can come from two classes: 0x0002 and 0x8002 both
            // print as "BoardInfo".
            if (Enum.IsDefined(typeof(CommonCmd), cmd)) return ((CommonCmd)cmd).ToString();
            if (Enum.IsDefined(typeof(SwitchCmd), cmd)) return ((SwitchCmd)cmd).ToString();
            if (Enum.IsDefined(typeof(ProductionCmd), cmd)) return ((ProductionCmd)cmd).ToString();
            return $"0x{cmd:X4}";
        }

        /// <summary>ERR 값의 이름(응답) 또는 16진수 값.</summary>
        public static string ErrName(byte err)
        {
            // ErrCode is tried first, so 0x01 prints as OperationErr, and an unlisted byte such as
            // 0x42 prints as "0x42".
            if (Enum.IsDefined(typeof(ErrCode), err)) return ((ErrCode)err).ToString();
            if (Enum.IsDefined(typeof(QueryCode), err)) return ((QueryCode)err).ToString();
            return $"0x{err:X2}";
        }

        /// <summary>
        /// ERR 값은 응답(ErrCode)과 요청(QueryCode)이 같은 "이름 공간" 을 공유합니다.
        /// 어느 방향 프레임이냐에 따라 올바른 이름을 붙여 보여 줍니다.
        /// </summary>
        public static string ReqErrName(byte err, bool isTx)
        {
            // On sent frames ERR carries the read/write flag, so 0x01 reads "WRITE" when isTx is
            // true and "OperationErr" when it is false.
            if (isTx)
            {
                if (err == (byte)QueryCode.Read) return "READ";
                if (err == (byte)QueryCode.Write) return "WRITE";
                return $"0x{err:X2}";
            }
            return ErrName(err);
        }

        /// <summary>
        /// 패킷 한 개를 사람이 읽을 수 있는 한 줄로.
        ///
        /// 예: addr=0x01 ch=0x01 cmd=BoardInfo err=Ok len=38 crc=OK
        /// </summary>
        public static string FormatPacket(ParsedPacket p)
        {
            // len is the length of the decoded Data array, so an empty packet shows len=0.
            string head = $"addr=0x{p.Addr:X2} ch=0x{p.Ch:X2} cmd={CmdName(p.Cmd)} err={ErrName(p.Err)} " +
                          $"len={p.Data.Length} crc={(p.CrcOk ? "OK" : "BAD")}";
            string body = DescribeData(p);
            // The separator is added only when DescribeData produced text.
            return body.Length > 0 ? head + "  | " + body : head;
        }

        /// <summary>Data 영역을 사람이 읽을 수 있는 형태로(지원되는 CMD 만).</summary>
        public static string DescribeData(ParsedPacket p)
        {
            // This early return also guarantees that the Data[0] reads below have at least one
            // byte.
            if (p.Data == null || p.Data.Length == 0) return "";

            // A decode exception becomes an inline message, so one bad packet cannot stop the rest
            // of the frame from being formatted.
            try
            {
                switch (p.Cmd)
                {
                    case (ushort)CommonCmd.BoardInfo:
                    case (ushort)ProductionCmd.BoardInfo:
                        var bi = Decode.BoardInfo(p.Data);
                        // Decode.BoardInfo returns null for fewer than 37 bytes, and that leaves
                        // the body empty.
                        return bi != null
                            ? $"model={bi.Model} sn={bi.Serial} date={bi.Year:0000}-{bi.Month:00}-{bi.Day:00} " +
                              $"fw={bi.Firmware:0.00} fpga={bi.Fpga:0.00} proto={bi.ProtocolVer} " +
                              $"DAC={bi.DacCh} ADC={bi.AdcCh} AUX={bi.AuxAdcCh}"
                            : "";

                    case (ushort)CommonCmd.StatusRegister:
                    case (ushort)ProductionCmd.StatusRegister:
                        var sr = Decode.StatusRegister(p.Data);
                        var flags = new System.Collections.Generic.List<string>();
                        // Only flags that are set are listed: a status byte of 0x81 gives
                        // initial_fail and safe_alarm, and 0x00 gives "normal".
                        foreach (var kv in sr) if (kv.Value) flags.Add(kv.Key);
                        return "status: " + (flags.Count > 0 ? string.Join(", ", flags) : "normal");

                    case (ushort)SwitchCmd.Alarm:
                        return "alarm: " + Decode.Alarm(p.Data);

                    case (ushort)SwitchCmd.ViMode:
                        return "mode=" + EnumName(typeof(ViMode), p.Data[0]);

                    case (ushort)SwitchCmd.CurrentRange:
                        return $"range={p.Data[0]}";

                    case (ushort)SwitchCmd.PdDirection:
                        return "direction=" + EnumName(typeof(PdDirection), p.Data[0]);

                    case (ushort)SwitchCmd.ViChannel:
                    case (ushort)SwitchCmd.ViChannelOff:
                    case (ushort)SwitchCmd.PdChannel:
                    case (ushort)SwitchCmd.PdChannelOff:
                        // Zero means every channel is off; for example, Data[0]=2 gives
                        // "channel=CC_H".
                        return p.Data[0] == 0 ? "channel=ALL_OFF" : "channel=" + EnumName(typeof(SwitchFunc), p.Data[0]);

                    case (ushort)SwitchCmd.ViChannelAll:
                        return "channels=" + Decode.ChannelBitmap(p.Data);
                }
            }
            catch (Exception ex)
            {
                return "(decode error: " + ex.Message + ")";
            }
            return "";
        }

        /// <summary>
        /// 수신 프레임을 사람이 읽을 수 있게. 패킷이 여러 개면 줄을 바꿔 모두 보여 줍니다.
        /// </summary>
        public static string FormatFrame(ParsedFrame f)
        {
            var sb = new StringBuilder();
            // crc2 compares the wrapper XOR, and bare inner packets always report OK here.
            sb.AppendFormat("[FRAME] addr2=0x{0:X2} ch2=0x{1:X2} bypass={2} crc2={3} pkts={4}",
                            f.Addr2, f.Ch2, f.Bypass, f.Crc2Ok ? "OK" : "BAD", f.Packets.Count);
            foreach (var p in f.Packets)
            {
                sb.Append("\n   ");
                sb.Append(FormatPacket(p));
            }
            return sb.ToString();
        }

        private static string EnumName(Type t, byte value)
        {
            // The byte argument matches byte-backed enums such as ViMode: 0x01 gives "Voltage" and
            // 0x05 gives "0x05".
            return Enum.IsDefined(t, value) ? Enum.GetName(t, value) : $"0x{value:X2}";
        }
    }
}
